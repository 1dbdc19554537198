using ImgCore;
using ALLATO.Core.LocalAdjustments.Mask;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	/// <summary>
	/// Represents class that can execute/revert operation
	/// </summary>
	internal class IgnoreFirstDoAction : GeometryAwareAction
	{
		[NotNull] private readonly IMaskOperation m_operation;
		private readonly string m_name;
		private readonly bool m_ignoreFirstTime;

		/// <summary>
		/// Initializes a new instance of the <see cref="IgnoreFirstDoAction" /> class.
		/// </summary>
		/// <param name="argOwningImage">The active image.</param>
		/// <param name="argOperation">The mask operation to execute.</param>
		/// <param name="argName">The name for the undo action name.</param>
		/// <param name="argIgnoreFirstTime">If true, the first time the <see cref="Do" /> does not call the given operation.</param>
		public IgnoreFirstDoAction([CanBeNull] ICoreImage argOwningImage, [NotNull] IMaskOperation argOperation, [CanBeNull] string argName, bool argIgnoreFirstTime) : base(argOwningImage)
		{
			m_operation = argOperation;
			m_name = argName;
			m_ignoreFirstTime = argIgnoreFirstTime;
		}

		private bool m_isFirstTime = true;

		/// <inheritdoc />
		public override void Do()
		{
			// The first Do is skipped when the operation already ran before the action was
			// recorded; later redos run it.
			if (m_ignoreFirstTime && m_isFirstTime)
			{
				m_isFirstTime = false;
				return;
			}

			// The first-call flag is consumed before the size check, so a skipped first Do never
			// runs later.
			if (IsDimensionChanged())
			{
				return;
			}

			m_operation.Execute();
		}

		/// <inheritdoc />
		public override void Undo()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			m_operation.Revert();
		}

		/// <inheritdoc />
		public override string Name => m_name;
	}
}
