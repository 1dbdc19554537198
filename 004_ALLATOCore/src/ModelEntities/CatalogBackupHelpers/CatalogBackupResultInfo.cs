/*
 * Holds the result of a finished catalog backup: its outcome, the folder it was written to and how
 * long it took.
 */
using System;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.ModelEntities.CatalogBackupHelpers;

internal class CatalogBackupResultInfo : ICatalogBackupResultInfo
{
	public CatalogBackupResult Result { get; set; }

	public string CatalogBackupFolderLocation { get; set; }

	public TimeSpan CatalogBackupExecutionTime { get; set; }
}
