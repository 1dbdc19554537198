/*
 * Snapshot-based undo for a mask. Do and Undo each clone the current active mask into one slot; if
 * the other slot holds a snapshot, they install a clone of it as the active mask and clear that
 * slot. The mask is found through the variant by a protection-mask flag, by retouching mask type
 * and index, or by local adjustments layer index. A counter shared between actions and chosen by
 * mask type limits how many actions keep their snapshots; older actions drop theirs and become
 * non-undoable.
 */
using System;
using System.ComponentModel;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Core.Retouching;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	public class UndoableMaskStateAction : GeometryAwareAction
	{
		private readonly IMaskUndoCounterProvider m_actionStateCounterProvider;
		private IUndoableMaskStateActionCounter m_stateActionCounter;
		private readonly int m_layerIndex;
		private readonly ICoreVariant m_variant;

		private bool m_isBlemishProtectionMask;
		private bool m_isStrayHairProtectionMask;
		private readonly IC_RetouchingMaskType? m_retouchingMaskType;

		/// <summary>
		/// Number of shared-counter increments since this action last ran; reset on each Do and
		/// Undo.
		/// </summary>
		private int m_instancesCreatedAfterMe;

		private ImgCore.LocalAdjustmentsMaskHandle m_maskBefore;
		private ImgCore.LocalAdjustmentsMaskHandle m_maskAfter;
		private bool m_canUndo = true;

		public UndoableMaskStateAction(
			string              argUndoActionName,
			ICoreVariant        argVariant,
			int                 argLayerIndex                 = -1,
			IMaskUndoCounterProvider argActionStateCounterProvider = null,
			bool                argIsBlemishProtectionMask    = false,
			bool                argIsStrayHairProtectionMask  = false,
			IC_RetouchingMaskType? argRetouchingMaskType      = default)
			: base(argVariant?.CoreImage)
		{
			Name = argUndoActionName;
			m_variant = argVariant;
			m_layerIndex = argLayerIndex;
			m_actionStateCounterProvider = argActionStateCounterProvider ?? MaskUndoCountProvider.Instance;
			m_isBlemishProtectionMask = argIsBlemishProtectionMask;
			m_isStrayHairProtectionMask = argIsStrayHairProtectionMask;
			m_retouchingMaskType = argRetouchingMaskType;
		}

		public override string Name { get; }
		public override bool CanUndo => m_canUndo;

		~UndoableMaskStateAction()
		{
			// This destructor is primarily for debugging purposes so that we can see from within a debugger whether
			// objects of this type have been collected.
		}

		public void InstanceCounterPropertyChanged(object argSender, PropertyChangedEventArgs argE)
		{
			// Each Count change means another action started using the same counter. For example,
			// with the default provider's non-parametric limit of 21, the 21st later increment
			// clears both snapshots, sets CanUndo to false and unsubscribes, so this handler does
			// not fire again.
			m_instancesCreatedAfterMe++;
#region STACK SRR CHANGES
			if (m_stateActionCounter != null && m_instancesCreatedAfterMe >= m_stateActionCounter.MaximumStates)
#endregion
			{
				m_canUndo = false;
				m_maskBefore = null;
				m_maskAfter = null;
				// ReSharper disable once DelegateSubtraction
				PropertyChangedEventManager.RemoveHandler((INotifyPropertyChanged)m_stateActionCounter, InstanceCounterPropertyChanged, nameof(IUndoableMaskStateActionCounter.Count));
			}
		}

		private LocalAdjustmentsMask GetActiveMask()
		{
			if (m_variant != null)
			{
				if (m_isBlemishProtectionMask)
				{
					return m_variant.RetouchingLayers.BlemishRemovalProtectionMask;
				}
				else if (m_isStrayHairProtectionMask)
				{
					return m_variant.RetouchingLayers.StrayHairProtectionMask;
				}
				else
				{
					if (m_retouchingMaskType != null)
					{
						var retouchingLayers = m_variant.RetouchingLayers;
						// An out-of-range index gives null, which leaves the active mask
						// untouched.
						if (m_layerIndex < 0 || m_layerIndex >= retouchingLayers.Count)
						{
							return null;
						}
						return retouchingLayers[m_layerIndex].GetMaskWithType(m_retouchingMaskType.Value);
					}
					var la_layer = m_variant.LocalAdjustmentsLayers[m_layerIndex];
					if (la_layer != null)
					{
						return la_layer.Mask;
					}
				}
			}

			return null;
		}

		private LocalAdjustmentsMaskHandle GetActiveMaskHandle()
		{
			return GetActiveMask()?.GetHandle();
		}

		public override void Do()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			// On the first Do, m_maskAfter is null, so this only snapshots the current mask into
			// m_maskBefore and leaves the mask in place.
			SaveCurrentMaskAndReplaceItWithACloneOf(ref m_maskBefore, ref m_maskAfter);
		}

		public override void Undo()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			// Mirror of Do: saves the current state as the redo snapshot and reinstalls the before
			// snapshot.
			SaveCurrentMaskAndReplaceItWithACloneOf(ref m_maskAfter, ref m_maskBefore);
		}

		private void SaveCurrentMaskAndReplaceItWithACloneOf(ref LocalAdjustmentsMaskHandle argMaskToBackup, ref LocalAdjustmentsMaskHandle argNewMask)
		{
			var activeHandle = GetActiveMaskHandle();
			// With no active mask, the backup slot keeps its previous value.
			if (activeHandle != null)
			{
				argMaskToBackup = activeHandle.CloneWithLogging(nameof(SaveCurrentMaskAndReplaceItWithACloneOf));
			}

			m_instancesCreatedAfterMe = 0;
			#region STACK SRR CHANGES
			// The counter is chosen and incremented only on the first save, from the type of the
			// first snapshot; a null snapshot selects the parametric counter. Incrementing before
			// subscribing keeps this action's own increment out of m_instancesCreatedAfterMe.
			if (m_stateActionCounter == null)
			{
				m_stateActionCounter = m_actionStateCounterProvider.GetActionCounterForMask(argMaskToBackup);
				m_stateActionCounter.Increment();
				PropertyChangedEventManager.AddHandler((INotifyPropertyChanged)m_stateActionCounter, InstanceCounterPropertyChanged, nameof(IUndoableMaskStateActionCounter.Count));
			}

			var activeMask = GetActiveMask();
			if (activeMask != null && argNewMask != null)
			{
				var newMaskHandle = argNewMask?.CloneWithLogging(nameof(SaveCurrentMaskAndReplaceItWithACloneOf));
				if (newMaskHandle != null)
				{
					LocalAdjustmentsMask.GeneratedMaskContentsType generatedMaskContentsType;
					// The generator and skin type are read from the snapshot's metadata and passed
					// to SetHandle along with it.
					newMaskHandle.TryGetMetadataValue("MaskGenerator", out generatedMaskContentsType);

					LocalAdjustmentsMask.SkinMaskType skinMaskType;
					newMaskHandle.TryGetMetadataValue("SkinOptions", out skinMaskType);
					activeMask.SetHandle(newMaskHandle, false, generatedMaskContentsType, skinMaskType);
				}
			}
			#endregion

			// Clearing the consumed slot keeps the snapshots alternating: after Do only
			// m_maskBefore is held, and after Undo only m_maskAfter is held.
			argNewMask = null;
		}
	} // class UndoableMaskStateAction
}
