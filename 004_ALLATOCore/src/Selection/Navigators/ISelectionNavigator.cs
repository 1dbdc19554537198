/*
 * Moves the primary variant in a collection to the first, the last, or a step count away. The
 * predict method returns a tuple: the next variant, a validity flag and whether navigation will go
 * further.
 */
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Selection.Navigators
{
	public interface ISelectionNavigator
	{
		void NavigateToFirstVariant(ISimpleCollection argCollection);

		void NavigateToLastVariant(ISimpleCollection argCollection);

		void NavigateToNextPrimaryVariant(ISimpleCollection argCollection, int argStepCount);

		(IVariant Next, bool Valid, bool WillNavigateFurther) PredictNavigateToNextPrimaryVariant(
			ISimpleCollection argCollection, int argStepCount);
	}
}
