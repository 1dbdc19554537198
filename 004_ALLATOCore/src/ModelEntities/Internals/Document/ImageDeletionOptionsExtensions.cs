/*
 * Reduces a combination of deletion flags to the single option that takes priority. The result is
 * used when only one deletion action can be applied.
 */
namespace ALLATO.Core.ModelEntities.Internals.Document;

public static class ImageDeletionOptionsExtensions
{
	public static ImageDeletionOptions GetPrioritizedDeletionOption(this ImageDeletionOptions argOptions)
	{
		if (argOptions == ImageDeletionOptions.None)
		{
			return argOptions;
		}
		// The order of these checks sets the priority. For example, Trash | DeleteFromDisk returns
		// Trash, and RemoveFromProject | Trash returns RemoveFromProject.
		if ((argOptions & ImageDeletionOptions.RemoveFromCollectionOnly) == ImageDeletionOptions.RemoveFromCollectionOnly)
		{
			return ImageDeletionOptions.RemoveFromCollectionOnly;
		}
		if ((argOptions & ImageDeletionOptions.RemoveFromProject) == ImageDeletionOptions.RemoveFromProject)
		{
			return ImageDeletionOptions.RemoveFromProject;
		}
		if ((argOptions & ImageDeletionOptions.Trash) == ImageDeletionOptions.Trash)
		{
			return ImageDeletionOptions.Trash;
		}
		if ((argOptions & ImageDeletionOptions.RemoveReference) == ImageDeletionOptions.RemoveReference)
		{
			return ImageDeletionOptions.RemoveReference;
		}
		if ((argOptions & ImageDeletionOptions.DeleteFromDisk) == ImageDeletionOptions.DeleteFromDisk)
		{
			return ImageDeletionOptions.DeleteFromDisk;
		}
		if ((argOptions & ImageDeletionOptions.RemoveOfflineReference) == ImageDeletionOptions.RemoveOfflineReference)
		{
			return ImageDeletionOptions.RemoveOfflineReference;
		}
		// Reached when none of the six checked flags is set.
		return ImageDeletionOptions.None;
	}
}
