using ImgCore;
using ALLATO.Core.LocalAdjustments.Mask;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	/// <summary>
	/// Represents class that can execute/revert operation
	/// </summary>
	/// <typeparam name="T">The type of the operation argument.</typeparam>
	internal class IgnoreFirstDoAction<T> : GeometryAwareAction
	{
		[NotNull] private readonly IMaskOperation<T> m_operation;
		[CanBeNull] private readonly T m_param;
		private readonly string m_name;
		private readonly bool m_ignoreFirstTime;

		/// <summary>
		/// Initializes a new instance of the <see cref="IgnoreFirstDoAction{T}" /> class.
		/// </summary>
		/// <param name="argOwningImage">The active image.</param>
		/// <param name="argOperation">The mask operation to execute.</param>
		/// <param name="argParam">The parameter for the operation.</param>
		/// <param name="argName">The name for the undo action name.</param>
		/// <param name="argIgnoreFirstTime">If true, the first time the <see cref="Do" /> does not call the given operation.</param>
		public IgnoreFirstDoAction([CanBeNull] ICoreImage argOwningImage, [NotNull] IMaskOperation<T> argOperation, [CanBeNull] T argParam, [CanBeNull] string argName, bool argIgnoreFirstTime) : base(argOwningImage)
		{
			m_operation = argOperation;
			m_param = argParam;
			m_name = argName;
			m_ignoreFirstTime = argIgnoreFirstTime;
		}

		private bool m_isFirstTime = true;

		/// <inheritdoc />
		public override void Do()
		{
			// The first Do is skipped when the operation already ran before the action was
			// recorded; later redos execute it with the stored parameter.
			if (m_ignoreFirstTime && m_isFirstTime)
			{
				m_isFirstTime = false;
				return;
			}

			// The flag is consumed before the size check, so the skipped first call is never
			// replayed.
			if (IsDimensionChanged())
			{
				return;
			}

			m_operation.Execute(m_param);
		}

		/// <inheritdoc />
		public override void Undo()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			// Revert takes no parameter, so the operation itself must remember how to undo its
			// last Execute.
			m_operation.Revert();
		}

		/// <inheritdoc />
		public override string Name => m_name;
	}
}
