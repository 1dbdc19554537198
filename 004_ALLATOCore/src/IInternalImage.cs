/*
 * Defines the internal image contract, which adds persistency to IImage: events for deletion,
 * trash flag and location changes, a writable trash flag, the internal stack collection, a folder
 * location test and a normalized directory path.
 */
using System;
using System.ComponentModel;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Sync.Interfaces;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.ImageCoreWrapper;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core
{
	internal interface IInternalImage : IPersistencyImage, IImage, ICoreImage, IWhiteBalanceConverter, IDisposableEx, IDisposable,
										INotifyPropertyChanged, IUndo, IDisplayNameProvider, INotifyPropertyChangedWithOldNewChangeNotification,
										ICloudSyncCoreImage, IDocumentProvider, IEditableObservablePathProvider, IEditablePathProvider,
										IPathProvider, IObservablePathProvider
	{
		event EventHandler Deleted;

		/// <summary>
		/// This is a thread-safe observable collection of the concrete Stack type, while IImage
		/// exposes stacks read-only as IImagesStack.
		/// </summary>
		ThreadSafeObservableCollection<Stack> StacksInternal { get; }

		/// <summary>
		/// The HasTrashedFlagChanged event goes with the writable HasTrashedFlag property below.
		/// </summary>
		event EventHandler HasTrashedFlagChanged;

		bool HasTrashedFlag { get; set; }

		event EventHandler ImageLocationChanged;

		bool IsInLocation(FolderLocation location);

		string ImageDirectoryIdentificationNormalizedPath { get; }
	}
}
