namespace ALLATO.Core.ModelEntities
{
	/// <summary>
	/// PickLeastDangerousMethodAutomatically lets the code choose; the others force one method, and
	/// some are limited to certain document or collection kinds.
	/// </summary>
	public enum DeletionMethodSelectionOptions
	{
		PickLeastDangerousMethodAutomatically,
		RemoveFromCollectionOnly,
		RemoveFromProject, // only in sessions
		RemoveReference, // only in characteristic collections
		DeleteFromDisk,
		Trash // only in session
	}
}
