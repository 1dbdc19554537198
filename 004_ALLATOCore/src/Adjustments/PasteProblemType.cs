/*
 * Lists the kinds of paste problem, numbered zero through three.
 */
namespace ALLATO.Core.Adjustments
{
	public enum PasteProblemType
	{
		MaxLayersReach = 0,
		EngineUpgradeNeeded = 1,
		TryingToApplyToSource = 2,
		HealCloneDifferentDimensions = 3
	}
}
