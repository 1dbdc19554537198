/*
 * Progress snapshots for a catalog backup. A base class holds the step counts, the stage and the
 * item name, and derives a rounded percentage from the steps. Each subclass fixes its stage in its
 * constructor. The database subclass builds itself from a data-layer progress event: it picks the
 * stage from the event's source and takes the event's progress value as steps out of 100.
 */
using System;
using ALLATO.Core.Interfaces;
using GARTARO.DataCore;
using GARTARO.DataCore.Implementation.Sqlite;

namespace ALLATO.Core.ModelEntities.CatalogBackupHelpers;

internal class CatalogBackupProgressDataBase : ICatalogBackupProgressData
{
	public int TotalSteps { get; internal set; }
	public int CurrentStep { get; internal set; }

	/// <summary>
	/// Gives null while TotalSteps is zero or less, otherwise a rounded percentage; for example,
	/// step 1 of 3 gives 33.33, which rounds to 33.
	/// </summary>
	public int? TotalProgress => TotalSteps > 0 ? (int) Math.Round(CurrentStep * 100.0 / TotalSteps) : null;

	public CatalogBackupStage CurrentStage { get; set; }

	public string ItemName { get; internal set; }
}

internal class CatalogBackupProgressDataFinishingStage : CatalogBackupProgressDataBase
{
	public CatalogBackupProgressDataFinishingStage()
	{
		CurrentStage = CatalogBackupStage.Finishing;
	}
}

internal class CatalogBackupProgressDataPreperationStage : CatalogBackupProgressDataBase
{
	public CatalogBackupProgressDataPreperationStage()
	{
		CurrentStage = CatalogBackupStage.Preparation;
	}
}

internal class CatalogBackupProgressDataAdjustmentsFolderStage : CatalogBackupProgressDataBase
{
	public CatalogBackupProgressDataAdjustmentsFolderStage()
	{
		CurrentStage = CatalogBackupStage.AdjustmentsBackingUp;
	}
}

internal class CatalogBackupProgressDataDatabaseBackupStage : CatalogBackupProgressDataBase
{
	public CatalogBackupProgressDataDatabaseBackupStage(DataCoreProgressEventArgs args)
	{
		CurrentStage = CatalogBackupStage.DatabaseBackingUp;

		// Both database sources report the verification stage, while the backup source and any
		// other source report database backing up.
		switch (args.SourceType)
		{
			case EnumProgressSource.SecondaryDatabase:
			{
				CurrentStage = CatalogBackupStage.Verification;
			}
			break;
			case EnumProgressSource.PrimaryDatabase:
			{
				CurrentStage = CatalogBackupStage.Verification;
			}
			break;
			case EnumProgressSource.DatabaseBackup:
			{
				CurrentStage = CatalogBackupStage.DatabaseBackingUp;
			}
			break;
			default:
			{
				CurrentStage = CatalogBackupStage.DatabaseBackingUp;
			}
			break;
		}
		

		// With TotalSteps fixed at 100, the derived percentage equals this value; for example, 42
		// gives 42.
		CurrentStep = (int)args.Progress;
		TotalSteps = 100;
		ItemName = args.Message;
	}
}
