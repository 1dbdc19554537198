using ALLATO.Core.Resources;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	/// <summary>
	/// Undo action for move layers of LocalAdjustments layers
	/// </summary>
	internal class MoveLayerAction : GeometryAwareAction
	{
		/// <summary>
		/// The under edit layer collection
		/// </summary>
		[CanBeNull] private readonly LocalAdjustmentsLayerCollection mLA_Collection;

		/// <summary>
		/// The source index
		/// </summary>
		private readonly int mSrcIndex;

		/// <summary>
		/// The destination index
		/// </summary>
		private readonly int mDstIndex;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="LA_collection">The active LocalAdjustments layer collection</param>
		/// <param name="srcIndex">The layer original index</param>
		/// <param name="dstIndex">The destination index</param>
		/// <param name="argImg">The active image.</param>
		public MoveLayerAction([CanBeNull] LocalAdjustmentsLayerCollection LA_collection, int srcIndex, int dstIndex, ICoreImage argImg) : base(argImg)
		{
			mLA_Collection = LA_collection;
			mSrcIndex = srcIndex;
			mDstIndex = dstIndex;
		}

		/// <inheritdoc />
		public override void Do()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			if (mLA_Collection != null)
			{
				// Undo relies on moving from dst back to src restoring the original order.
				mLA_Collection.MoveWithNoUndo(mSrcIndex, mDstIndex);
			}
			else
			{
				Log.LogLineAndDebugFail("Failed doing move layer action - no la_collection");
			}
		}

		/// <inheritdoc />
		public override void Undo()
		{
			if (IsDimensionChanged())
			{
				return;
			}

			if (mLA_Collection != null)
			{
				mLA_Collection.MoveWithNoUndo(mDstIndex, mSrcIndex);
			}
			else
			{
				Log.LogLineAndDebugFail("Failed doing move layer action - no la_collection");
			}
		}

		/// <inheritdoc />
		public override string Name => I18N.LOCAL_ADJUSTMENTS_LAYER_MOVE;
	}
}
