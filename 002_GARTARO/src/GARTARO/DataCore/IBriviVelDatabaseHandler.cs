using System;
using System.Collections.Generic;

namespace GARTARO.DataCore
{
	/// <summary>
	/// Checks, mends, migrates and backs up an open document database. Failures of the database engine
	/// are thrown as <see cref="DataCoreException"/>.
	/// </summary>
	public interface IBriviVelDatabaseHandler : IDisposable
	{
		delegate void DatabaseProgressEventHandler(object sender, DataCoreProgressEventArgs args);

		event DatabaseProgressEventHandler DatabaseProgressEvent;

		bool UpdateVersionInfo(IBriviVelDatabaseVersionInfo argVersionInfo);

		bool AttempFixDatabase();

		bool RunDatabaseCheck(bool argQuickCheck);

		bool MigrateDatabase(IBriviVelDatabaseVersionInfo argVersionInfo, Dictionary<string, float> argAspectRatios);

		bool BackupDatabase(string argBackupPath, bool argCheckIntegrityBeforeBackup, bool argOptimizeBeforeBackup);
	}
}
