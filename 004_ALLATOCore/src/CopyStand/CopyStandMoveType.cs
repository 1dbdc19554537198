/*
 * Lists the copy stand move modes: step by default, slow or fast.
 */
namespace ALLATO.Core.CopyStand
{
	public enum CopyStandMoveType
	{
		StepMove = 0,
		SlowMove = 1,
		FastMove = 2
	}
}
