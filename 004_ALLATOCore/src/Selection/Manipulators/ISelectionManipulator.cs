/*
 * Updates a collection's selection either from a variant and a selection mode or by a number of
 * steps, each returning a bool. It raises an event for keyboard-driven selection changes.
 */
using System;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Selection.Manipulators
{
	public interface ISelectionManipulator
	{
		event EventHandler<UserKeyboardSelectionChangeEventArgs> UserKeyboardSelectionChange;

		bool UpdateSelection([NotNull] ISimpleCollection argCollection, [NotNull] IVariant argVariant,
			VariantSelectionMode argSelectionMode);

		bool UpdateSelection([NotNull] ISimpleCollection argCollection, int argNumberOfStepsToTake);
	}
}
