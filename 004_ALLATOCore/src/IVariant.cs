/*
 * Defines a variant of an image: a core variant with undo, property set, disposal, document access
 * and change notification. It adds a persistent id, a metadata dirty flag, a separate UI property
 * change event, a metadata snapshot, and association with cloud collections by UUID string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ALLATO.Core.Interfaces;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core
{
	public interface IVariant : ICoreVariant, IDisposableEx, IDisposable, IUndo, IPropertySet, IReadOnlyPropertySet, INotifyPropertyChanged,
								INotifyPropertyChangedWithOldNewChangeNotification, IDocumentProvider
	{
		long PersistentId { get; }

		bool IsMetadataDirty { get; set; }

		event PropertyChangedEventHandler UIPropertyChanged;

		IImage Image { get; }

		VariantMetadata GetMetadataSnapshot();

		IReadOnlyCollection<string> AssociatedCloudCollections { get; }

		void AssociateWithCloudCollection(string argCloudCollectionUuid);

		void DisassociateFromCloudCollection(string argCloudCollectionUuid);
	}
}
