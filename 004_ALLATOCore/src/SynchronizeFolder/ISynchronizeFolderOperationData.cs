/*
 * Describes a folder synchronization: image paths to import and to delete, their counts as long
 * values, and the catalog folder collection.
 */
using System.Collections.Generic;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.LocalAdjustments;

namespace ALLATO.Core.SynchronizeFolder
{
	public interface ISynchronizeFolderOperationData
	{
		IEnumerable<string> ImagesToBeDeleted { get; }

		IEnumerable<string> ImagesToBeImported { get; }

		long ImagesToBeImportedCount { get; }

		long ImagesToBeDeletedCount { get; }

		ICatalogFolderCollection Collection { get; }
	}
}
