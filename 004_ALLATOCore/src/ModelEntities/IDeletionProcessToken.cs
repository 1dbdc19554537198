/*
 * Carries the chosen deletion-method policy through a deletion, along with an earlier user choice
 * about referenced images and the collection and document the deletion started from.
 */
namespace ALLATO.Core.ModelEntities
{
	public interface IDeletionProcessToken
	{
		DeletionMethodSelectionOptions HowToSelectDeletionMethod { get; }
		bool UserHasAlreadyIndicatedThatSheWantsReferencedImagesToBeUnreferenced { get; }

		// ReSharper disable once InconsistentNaming
		ICollection CollectionRequestStarted { get; }
		IBriviVelDocument DocumentRequestStarted { get; }
	}
}
