/*
 * Sorts stacks by the camera lens metadata value, comparing it as a string.
 */
namespace ALLATO.Core
{
	internal class SortCameraLens : MetaSort
	{
		public SortCameraLens(bool sortAscending)
			: base(sortAscending, numericCompare: false)
		{ // noop
		}


		protected override string MetaKey
		{
			get { return "IB_S_CAMERA_LENS"; }
		}

		public override SortedOrder SortedOrder
		{
			get { return SortedOrder.cameraLens; }
		}
	}
}
