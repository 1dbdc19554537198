using ImgCore;
using ALLATO.Core.LocalAdjustments.Mask;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	/// <summary>
	/// <see cref="UndoableAction" /> that apply specific mask operation
	/// </summary>
	/// <typeparam name="T">The type of the operation argument.</typeparam>
	internal class ImageOperationAction<T> : GeometryAwareAction
	{
		[NotNull] private readonly IMaskOperation<T> m_transaction;
		[CanBeNull] private readonly T m_param;
		private readonly string m_name;

		/// <summary>
		///  Create new instance of local ajusment operation
		/// </summary>
		/// <param name="argOwningImage">The image that owns the local adjustments</param>
		/// <param name="argTransaction">The operation that we wish to apply</param>
		/// <param name="argParam">The parameter for the operation.</param>
		/// <param name="argName">The name for the undo action name.</param>
		public ImageOperationAction([CanBeNull] ICoreImage argOwningImage, [NotNull] IMaskOperation<T> argTransaction, [CanBeNull] T argParam, [CanBeNull] string argName) : base(argOwningImage)
		{
			m_transaction = argTransaction;
			m_param = argParam;
			m_name = argName;
		}

		/// <inheritdoc />
		public override void Do()
		{
			// Every Do, including the first, executes the operation; use IgnoreFirstDoAction when
			// it already ran.
			if (IsDimensionChanged())
			{
				return;
			}

			m_transaction.Execute(m_param);
		}

		/// <inheritdoc />
		public override void Undo()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			// Revert takes no parameter; the operation must hold whatever state it needs to undo.
			m_transaction.Revert();
		}

		/// <inheritdoc />
		public override string Name => m_name;
	}
}
