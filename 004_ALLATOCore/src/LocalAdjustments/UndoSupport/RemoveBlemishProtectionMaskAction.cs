/*
 * Undoable action that removes a retouching layer collection's blemish-removal protection mask,
 * keeping a copy on disk so it can be restored. Do swaps the current mask to disk through the
 * injected factory, then clears it. Undo reads the swapped mask back, converts it into a live
 * mask, sets it again and disposes the swapper. Both steps do nothing if IsDimensionChanged
 * reports a changed image geometry, and CanUndo is true only while a swapper is held.
 */
using System;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Serialization;
using ALLATO.Core.Retouching;
using ALLATO.Framework;
using ALLATO.Localization;
using GARTARO.ResharperAnnotations;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	internal class RemoveBlemishProtectionMaskAction : GeometryAwareAction
	{
		[NotNull]
		private readonly Func<LocalAdjustmentsMask, IObjectToDiskSwapper<SerializableLocalAdjustmentsMask>> m_createObjectToDiskSwapper;
		private IRetouchingLayerCollection m_retouchLayerCollection;
		/// <summary>
		/// Holds the saved mask between Do and Undo; null means there is nothing to restore.
		/// </summary>
		private IObjectToDiskSwapper<SerializableLocalAdjustmentsMask> m_maskSwapper;

		public RemoveBlemishProtectionMaskAction([NotNull] Func<LocalAdjustmentsMask, IObjectToDiskSwapper<SerializableLocalAdjustmentsMask>> argCreateObjectToDiskSwapper, [NotNull] IRetouchingLayerCollection argRetouchingLayerCollection, ICoreImage argImage) : base(argImage)
		{
			m_createObjectToDiskSwapper = argCreateObjectToDiskSwapper;
			m_retouchLayerCollection = argRetouchingLayerCollection;
		}

		public override string Name => Localize.BLEMISH_PROTECTION_RESET_MASK;

		public override bool CanUndo => m_maskSwapper != null;

		public override void Do()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			LocalAdjustmentsMask protectMask = m_retouchLayerCollection.BlemishRemovalProtectionMask;
			if (protectMask == null)
			{
				// Do requires an existing protection mask; calling it without one throws instead
				// of recording an empty undo step.
				throw new NullReferenceException("m_blemishMask was NULL when Do() of RemoveBlemishProtectionMaskAction");
			}

			m_maskSwapper = m_createObjectToDiskSwapper(protectMask);
			// If the factory returns nothing or the swap fails, the mask stays in place and the
			// swapper is dropped. CanUndo then reports false.
			if (m_maskSwapper == null || !m_maskSwapper.TrySwapToDisk())
			{
				Log.LogLineAndDebugFail("ERROR Failed when swapping mask to disk as part of RemoveBlemishProtectionMaskAction.");
				DisposeMaskSwapper();
				return;
			}

			// Remove blemish mask
			m_retouchLayerCollection.SetBlemishRemovalProtectionMask(null, true);
		}

		public override void Undo()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			if (m_maskSwapper == null || !m_maskSwapper.TryGetValue(out SerializableLocalAdjustmentsMask tempMask))
			{
				return;
			}

			// The serialized copy from disk is turned back into a live mask before it is
			// reattached, notifying through the true flag as Do did.
			LocalAdjustmentsMask blemishRemovalProtectionMask = LocalAdjustmentsMaskSerializer.ConvertFromSerializable(tempMask);
			m_retouchLayerCollection.SetBlemishRemovalProtectionMask(blemishRemovalProtectionMask, true);

			// This mask is no longer needed
			DisposeMaskSwapper();
		}

		/// <summary>
		/// Disposes the swapper when it implements IDisposable and clears the field, so a second
		/// Undo finds nothing to restore.
		/// </summary>
		private void DisposeMaskSwapper()
		{
			(m_maskSwapper as IDisposable)?.Dispose();
			m_maskSwapper = null;
		}
	}
}
