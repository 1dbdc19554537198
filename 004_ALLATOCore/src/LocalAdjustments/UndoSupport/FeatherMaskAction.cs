using ImgCore;
using ALLATO.Core.Resources;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	using I18N = ALLATO.Core.Resources.I18N;

	/// <summary>
	/// Undo action for feathering a LocalAdjustments layer mask.
	/// </summary>
	internal class FeatherMaskAction : GeometryAwareAction
	{
		private readonly ICoreImage m_owningImage;
		private readonly CoreLocalAdjustmentsLayer m_coreLayer;
		private readonly float m_radius;
		private readonly LocalAdjustmentsMaskHandle m_handle;

		/// <summary>
		/// Initializes a new instance of the <see cref="FeatherMaskAction" /> class.
		/// </summary>
		/// <param name="argOwningImage">The LocalAdjustments-owning image.</param>
		/// <param name="argCoreLayer">The LocalAdjustments layer.</param>
		/// <param name="argRadius">The radius parameter in pixels.</param>
		/// <param name="argHandle">The mask handle for use with undo.</param>
		public FeatherMaskAction(ICoreImage argOwningImage, CoreLocalAdjustmentsLayer argCoreLayer, float argRadius, LocalAdjustmentsMaskHandle argHandle) : base(argOwningImage)
		{
			m_owningImage = argOwningImage;
			m_coreLayer = argCoreLayer;
			m_radius = argRadius;
			m_handle = argHandle;
		}

		/// <inheritdoc />
		public override void Do()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			// Re-applies the feather with the stored radius on every redo.
			m_coreLayer.ApplyFeatherMaskNoUndo(m_owningImage, m_radius);
		}

		/// <inheritdoc />
		public override void Undo()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			// Undo restores from the handle captured at construction, not by inverting the
			// feather.
			m_coreLayer.FeatherMaskUndo(m_owningImage, m_handle);
		}

		/// <inheritdoc />
		public override string Name => I18N.FEATHER_MASK;
	}
}
