/*
 * Layer collection with read-write access, change notification, a dirty flag and a settable parent
 * variant. Both FastClone overloads take the undo manager the clone will use; one also takes a
 * caller string, and the other filters layers with a predicate.
 */
using System.ComponentModel;

using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.LocalAdjustments
{
	public interface ILocalAdjustmentsLayerCollection : IReadWriteLocalAdjustmentsLayerCollection, INotifyPropertyChanged
	{
		bool CollectionDirty { get; set; }
		ICoreVariant ParentVariant { get; set; }
		ILocalAdjustmentsLayerCollection FastClone(IUndoManager argUndoManagerForTheClone, string argCaller);
		ILocalAdjustmentsLayerCollection FastClone(Func<CoreLocalAdjustmentsLayer, bool> argPredicate, IUndoManager argUndoManagerForTheClone);
		void UpdateOwningVariantInformation(ICoreVariant argCoreVariant, IUndoManager argUndoManager);
		void CopyInsideMcVariant(McVariantManagedHandle argV);
	}
}
