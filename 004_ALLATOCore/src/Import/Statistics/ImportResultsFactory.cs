/*
 * Creates the starting ImportResults from the settings and document, with all counters at zero and
 * the target folder forced to end in a backslash, so a null ToFolder yields a lone backslash.
 */
using ALLATO.Core.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.Statistics;

class ImportResultsFactory {
	internal ImportResults Create([NotNull]IImportSettings argSettings,[NotNull] IBriviVelDocument argDocument) {
		var toFolder = argSettings.ToFolder ?? string.Empty;
		if (!toFolder.EndsWith("\\")) {
			toFolder += "\\";
		}

		return new ImportResults {
			Document = argDocument, DestinationRootDir = toFolder,
			OpenFolderBehavior = argSettings.OpenFolderBehavior
		};
	}
}
