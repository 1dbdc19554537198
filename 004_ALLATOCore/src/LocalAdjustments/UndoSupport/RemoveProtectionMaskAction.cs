using System;
using ALLATO.Core.LocalAdjustments.Serialization;
using ALLATO.Core.Retouching;
using ALLATO.Core.Resources;
using ALLATO.Framework;
using ALLATO.Core.UndoSupport;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	/// <summary>
	/// Undo action for removing a protection mask.
	/// </summary>
	internal class RemoveProtectionMaskAction : GeometryAwareAction
	{
		[NotNull] private readonly Func<LocalAdjustmentsMask, IObjectToDiskSwapper<SerializableLocalAdjustmentsMask>> m_createObjectToDiskSwapper;
		[NotNull] private readonly IRetouchingLayerCollection m_retouchLayerCollection;
		[NotNull] private readonly Func<IRetouchingLayerCollection, LocalAdjustmentsMask> m_getMask;
		[NotNull] private readonly Action<IRetouchingLayerCollection, LocalAdjustmentsMask> m_setMask;
		private readonly string m_name;
		private IObjectToDiskSwapper<SerializableLocalAdjustmentsMask> m_maskSwapper;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoveProtectionMaskAction" /> class.
		/// </summary>
		/// <param name="argCreateObjectToDiskSwapper">The function to create the object to disk swapper.</param>
		/// <param name="argRetouchingLayerCollection">The layer collection containing the protection masks.</param>
		/// <param name="argImage">The active image.</param>
		/// <param name="argGetMask">The function to get the protection mask.</param>
		/// <param name="argSetMask">The function to set the protection mask back.</param>
		/// <param name="argName">The undo action name.</param>
		public RemoveProtectionMaskAction([NotNull] Func<LocalAdjustmentsMask, IObjectToDiskSwapper<SerializableLocalAdjustmentsMask>> argCreateObjectToDiskSwapper, [NotNull] IRetouchingLayerCollection argRetouchingLayerCollection, ICoreImage argImage, [NotNull] Func<IRetouchingLayerCollection, LocalAdjustmentsMask> argGetMask, [NotNull] Action<IRetouchingLayerCollection, LocalAdjustmentsMask> argSetMask, string argName) : base(argImage)
		{
			m_createObjectToDiskSwapper = argCreateObjectToDiskSwapper;
			m_retouchLayerCollection = argRetouchingLayerCollection;
			m_getMask = argGetMask;
			m_setMask = argSetMask;
			m_name = argName;
		}

		/// <inheritdoc />
		public override string Name => m_name;

		/// <inheritdoc />
		public override bool CanUndo => m_maskSwapper != null;

		/// <inheritdoc />
		public override void Do()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			var mask = m_getMask(m_retouchLayerCollection);
			if (mask == null)
			{
				throw new NullReferenceException("Protection mask was NULL when Do() of RemoveProtectionMaskAction");
			}

			m_maskSwapper = m_createObjectToDiskSwapper(mask);
			// On a failed swap the mask stays in place and CanUndo remains false.
			if (m_maskSwapper == null || !m_maskSwapper.TrySwapToDisk())
			{
				Log.LogLineAndDebugFail("ERROR Failed when swapping mask to disk as part of RemoveProtectionMaskAction.");
				DisposeMaskSwapper();
				return;
			}

			// The mask is only cleared once it is safely on disk.
			m_setMask(m_retouchLayerCollection, null);
		}

		/// <inheritdoc />
		public override void Undo()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			SerializableLocalAdjustmentsMask result;
			if (m_maskSwapper == null || !m_maskSwapper.TryGetValue(out result))
			{
				return;
			}

			var mask = LocalAdjustmentsMaskSerializer.ConvertFromSerializable(result);
			// Restoring also deletes the swap file, so the next Do must swap the mask out again.
			m_setMask(m_retouchLayerCollection, mask);

			DisposeMaskSwapper();
		}

		private void DisposeMaskSwapper()
		{
			(m_maskSwapper as IDisposable)?.Dispose();
			m_maskSwapper = null;
		}
	}
}
