/*
 * Declares an ordered, observable collection of retouching layers tied to a parent variant,
 * indexed by position, with a selected index and a dirty flag. Changes come in plain forms and
 * NoUndo forms, and the removal methods return a bool. The collection also holds the blemish and
 * stray-hair protection masks. It can find the layer for a face bounding box, create missing
 * layers with a mask creator, copy into a model variant, or fast-clone with its own undo manager.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.LocalAdjustments;

namespace ALLATO.Core.Retouching
{
	public interface IRetouchingLayerCollection : IEnumerable<CoreRetouchingLayer>, INotifyPropertyChanged
	{
		bool CollectionDirty { get; set; }

		int SelectedLayerIndex { get; set; }

		ICoreVariant ParentVariant { get; set; }

		int Count { get; }

		CoreRetouchingLayer AddNew(ICoreVariant argVariant);

		void AddWithNoUndo(CoreRetouchingLayer argLayer, int argInsertAtIndex = -1);

		void Add(CoreRetouchingLayer argLayer);

		bool RemoveNoUndo(CoreRetouchingLayer argLayer);

		bool RemoveAtNoUndo(int argIndex);

		bool Remove(CoreRetouchingLayer argLayer);

		bool TryClearBlemishProtectionMask();

		bool TryClearStrayHairProtectionMask();

		void Clear();

		CoreRetouchingLayer this[int argIndex] { get; }

		LocalAdjustmentsMask BlemishRemovalProtectionMask { get; }

		/// <summary>
		/// argNoUndo defaults to false, so callers pass true to opt out of undo.
		/// </summary>
		void SetBlemishRemovalProtectionMask(LocalAdjustmentsMask argNewMask, bool argNoUndo = false);

		LocalAdjustmentsMask StrayHairProtectionMask { get; }

		void SetStrayHairProtectionMask(LocalAdjustmentsMask argNewMask, bool argNoUndo = false);

		void UpdateOwningVariantInformation(ICoreVariant argCoreVariant, IUndoManager argUndoManager);

		void CopyInsideMcVariant(GARTARO.ModelCoreWrapper.McVariantManagedHandle argV);

		ICoreRetouchingLayer GetRetouchingLayerForFace(System.Drawing.RectangleF argFaceBoundingBox);

		void CreateLayersIfNeeded(RetouchingMaskCreator argMaskCreator);

		/// <summary>
		/// The clone takes the supplied undo manager, and argCallerForAnalytics names the caller.
		/// </summary>
		IRetouchingLayerCollection FastClone(IUndoManager argUndoManagerForTheClone, string argCallerForAnalytics);
	}
}
