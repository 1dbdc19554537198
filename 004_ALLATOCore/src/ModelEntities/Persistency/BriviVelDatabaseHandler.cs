/*
 * Wraps a data-core database handler so that callers mostly get DbResult codes or booleans instead
 * of engine exceptions. Each operation forwards to the wrapped handler inside a try block.
 * DataCoreException errors with a recognised type and number become specific DbResult values, and
 * other failures are logged and reported as Error or false; migration is the exception, because it
 * rethrows unrecognised engine errors. Progress from the wrapped handler is re-raised through two
 * events. The wrapper subscribes in its constructor and both unsubscribes and disposes the handler
 * in Dispose, so it owns that handler's lifetime.
 */
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.ModelEntities;
using ALLATO.Framework;
using GARTARO.DataCore;
using System;
using System.Collections.Generic;
using ALLATO.Core.Interfaces;
namespace ALLATO.Core.ModelEntities.Persistency
{
    public class BriviVelDatabaseHandler : IDisposable
    {
        /// <summary>
        /// These values are matched against DataCoreException.Type and Number in the catch blocks.
        /// The old-version match always requires this type too, the incompatible-version match
        /// requires it only in RunQuickDatabaseCheck, and the cannot-write match never checks it.
        /// </summary>
        private const uint DbEngineErrorType = 400;
        private const uint DbOldVersionErrorNumber = 9;
        private const uint DbVersionNotCompatibleErrorNumber = 12;
        private const uint DbCannotWriteErrorNumber = 13;
        /// <summary>
        /// Set once in the constructor and disposed by Dispose.
        /// </summary>
        private readonly IBriviVelDatabaseHandler handler;
        /// <summary>
        /// Both events fire for each progress event of the wrapped handler. This one gets the
        /// message and a float progress; ProgressEventWithSource gets the original sender and
        /// arguments unchanged.
        /// </summary>
        public event Action<string, float> ProgressEvent;
        public event Action<object, DataCoreProgressEventArgs> ProgressEventWithSource;
        /// <summary>
        /// datacoreHandler must not be null, because the event subscription dereferences it
        /// straight away.
        /// </summary>
        public BriviVelDatabaseHandler(IBriviVelDatabaseHandler datacoreHandler)
        {
            this.handler = datacoreHandler;
            handler.DatabaseProgressEvent += this.DatabaseHandlerProgressEvent;
        }
        /// <summary>
        /// Progress is cast to int before float, so a fractional value such as 42.7 reaches
        /// subscribers as 42. Events with no subscribers are skipped by the null-conditional calls.
        /// </summary>
        void DatabaseHandlerProgressEvent(object sender, DataCoreProgressEventArgs args)
        {
            this.ProgressEvent?.Invoke(args.Message, (float)(int)args.Progress);
            this.ProgressEventWithSource?.Invoke(sender, args);
        }
        /// <summary>
        /// Returns the wrapped handler's result. On any exception it logs the message, the full
        /// exception and the author, compatibility and format of argVersInfo through
        /// LogLineAndDebugFail, then returns false.
        /// </summary>
        public bool UpdateVersionInfo(IBriviVelDatabaseVersionInfo argVersInfo)
        {
            bool res = false;
            try
            {
                res = handler.UpdateVersionInfo(argVersInfo);
            }
            catch (Exception ex)
            {
                Log.LogLineAndDebugFail(
                    $"Update of the version history failed\r\n" +
                    $"Message = '{ex.Message}'\r\n" +
                    $"Call Stack = '{ex}'\r\n" +
                    $"The new version info is: Author = '{argVersInfo.Author}', Compatibility = '{argVersInfo.Compatibility}', Format = '{argVersInfo.Format}'");
                return false;
            }
            return res;
        }
        /// <summary>
        /// Returns Ok only when the wrapped fix call returns true. An old-version engine error
        /// gives DatabaseNeedsUpgrade, and the incompatible number with any type gives
        /// DatabaseVersionIsNotSupportedCannotOpen. Every other exception is logged under the
        /// Migration tag and gives Error.
        /// </summary>
        public ModelEntitiesErrors.DbResult AttempFixDatabase()
        {
            try
            {
                if (handler.AttempFixDatabase())
                {
                    return ModelEntitiesErrors.DbResult.Ok;
                }
            }
            catch (DataCoreException dex)
            {
                if (dex.Type == DbEngineErrorType
                    && dex.Number == DbOldVersionErrorNumber)
                {
                    return ModelEntitiesErrors.DbResult.DatabaseNeedsUpgrade;
                }
                if (dex.Number == DbVersionNotCompatibleErrorNumber)
                {
                    return ModelEntitiesErrors.DbResult.DatabaseVersionIsNotSupportedCannotOpen;
                }
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Migration, $"DataCoreException was caught when trying to fix the database: Error type: {dex.Type}, ErrorNumber: {dex.Number}, " +
                                                                          $"Error description: {dex.Description}, Error Details: {dex.Detail}");
                return ModelEntitiesErrors.DbResult.Error;
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Migration, $"An Exception was caught when trying to fix the database: Message: {ex.Message}, " +
                                                                          $"Error Stack Trace: {ex.StackTrace}");
                return ModelEntitiesErrors.DbResult.Error;
            }
            // Reached when the fix call returns false without throwing.
            return ModelEntitiesErrors.DbResult.Error;
        }

        /// <summary>
        /// Passes false to the wrapped check, while the quick variant passes true. Exceptions map
        /// the same way as in AttempFixDatabase.
        /// </summary>
        public ModelEntitiesErrors.DbResult RunFullDatabaseCheck()
        {
            try
            {
                if (handler.RunDatabaseCheck(false))
                {
                    return ModelEntitiesErrors.DbResult.Ok;
                }
            }
            catch (DataCoreException dex)
            {
                if (dex.Type == DbEngineErrorType
                    && dex.Number == DbOldVersionErrorNumber)
                {
                    return ModelEntitiesErrors.DbResult.DatabaseNeedsUpgrade;
                }
                if (dex.Number == DbVersionNotCompatibleErrorNumber)
                {
                    return ModelEntitiesErrors.DbResult.DatabaseVersionIsNotSupportedCannotOpen;
                }
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Migration, $"DataCoreException was caught when trying to validate the database: Error type: {dex.Type}, ErrorNumber: {dex.Number}, " +
                                                                          $"Error description: {dex.Description}, Error Details: {dex.Detail}");
                return ModelEntitiesErrors.DbResult.Error;
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Migration, $"An Exception was caught when trying to validate the database: Message: {ex.Message}, " +
                                                                          $"Error Stack Trace: {ex.StackTrace}");
                return ModelEntitiesErrors.DbResult.Error;
            }
            // A check that completes but fails reports DatabaseNeedsFixing, not Error.
            return ModelEntitiesErrors.DbResult.DatabaseNeedsFixing;
        }

        /// <summary>
        /// Same as RunFullDatabaseCheck except it passes true, and the incompatible-version match
        /// also requires DbEngineErrorType. For example, number 12 with a different type is logged
        /// here and gives Error.
        /// </summary>
        public ModelEntitiesErrors.DbResult RunQuickDatabaseCheck()
        {
            try
            {
                if (handler.RunDatabaseCheck(true))
                {
                    return ModelEntitiesErrors.DbResult.Ok;
                }
            }
            catch (DataCoreException dex)
            {
                if (dex.Type == DbEngineErrorType
                    && dex.Number == DbOldVersionErrorNumber)
                {
                    return ModelEntitiesErrors.DbResult.DatabaseNeedsUpgrade;
                }
                if (dex.Type == DbEngineErrorType
                    && dex.Number == DbVersionNotCompatibleErrorNumber)
                {
                    return ModelEntitiesErrors.DbResult.DatabaseVersionIsNotSupportedCannotOpen;
                }
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Migration, $"DataCoreException was caught when trying to validate the database: Error type: {dex.Type}, ErrorNumber: {dex.Number}, " +
                                                                          $"Error description: {dex.Description}, Error Details: {dex.Detail}");
                return ModelEntitiesErrors.DbResult.Error;
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Migration, $"An Exception was caught when trying to validate the database: Message: {ex.Message}, " +
                                                                          $"Error Stack Trace: {ex.StackTrace}");
                return ModelEntitiesErrors.DbResult.Error;
            }
            return ModelEntitiesErrors.DbResult.DatabaseNeedsFixing;
        }

        /// <summary>
        /// Builds version info with argInfo.EngineeringName as both first and third argument and a
        /// fixed version string, then migrates with the aspect-ratio dictionary. A null argument
        /// raises NullReferenceException inside the try, which the general catch logs and turns
        /// into Error.
        /// </summary>
        public ModelEntitiesErrors.DbResult MigrateToCurrentVersion(AuthorInfo argInfo, DocumentMigrationExtraData argDocumentMigrationExtraData)
        {
            try
            {
                if (handler.MigrateDatabase(DataCoreFactory.CreateDatabaseVersionInfo(argInfo.EngineeringName, "10.0.0 Mac / 10.0.0 Win", argInfo.EngineeringName), argDocumentMigrationExtraData.AspectRatioDictionary))
                {
                    return ModelEntitiesErrors.DbResult.Ok;
                }
            }
            catch (DataCoreException dex)
            {
                if (dex.Type == DbEngineErrorType
                    && dex.Number == DbOldVersionErrorNumber)
                {
                    return ModelEntitiesErrors.DbResult.DatabaseNeedsUpgrade;
                }
                if (dex.Number == DbVersionNotCompatibleErrorNumber)
                {
                    return ModelEntitiesErrors.DbResult.DatabaseVersionIsNotSupportedCannotOpen;
                }

                // Only migration maps the cannot-write engine error, and it maps it to
                // DatabaseIsReadOnly.
                if (dex.Number == DbCannotWriteErrorNumber)
                {
                    return ModelEntitiesErrors.DbResult.DatabaseIsReadOnly;
                }
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Migration, $"DataCoreException was caught when trying to migrate the database: Error type: {dex.Type}, ErrorNumber: {dex.Number}, " +
                                                                          $"Error description: {dex.Description}, Error Details: {dex.Detail}");
                // An unrecognised DataCoreException is rethrown after logging, and the following
                // catch (Exception) does not intercept it, so callers of migration must handle it.
                throw;
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Migration, $"An Exception was caught when trying to migrate the database: Message: {ex.Message}, " +
                                                                          $"Error Stack Trace: {ex.StackTrace}");
                return ModelEntitiesErrors.DbResult.Error;
            }
            // A migration that returns false without throwing reports Error.
            return ModelEntitiesErrors.DbResult.Error;
        }

        /// <summary>
        /// Passes the path and both flags straight through. Any exception, engine or not, is logged
        /// and becomes false, so callers see the same result for a refused backup and a thrown one.
        /// </summary>
        public bool BackupDatabase(string backupFullPath, bool checkIntegrityBeforeBackup, bool optimizeBeforeBackup)
        {
            try
            {
                return handler.BackupDatabase(backupFullPath, checkIntegrityBeforeBackup, optimizeBeforeBackup);
            }
            catch (DataCoreException dex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Migration, $"DataCoreException was caught when trying to backup the database: Error type: {dex.Type}, ErrorNumber: {dex.Number}, " +
                                                                          $"Error description: {dex.Description}, Error Details: {dex.Detail}");
                return false;
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Migration, $"An Exception was caught when trying to backup the database: Message: {ex.Message}, " +
                                                                          $"Error Stack Trace: {ex.StackTrace}");
                return false;
            }
        }

        /// <summary>
        /// Unsubscribes before disposing so the wrapped handler no longer calls back into this
        /// wrapper. The cast throws InvalidCastException if the handler does not implement
        /// IDisposable.
        /// </summary>
        public void Dispose()
        {
            if (this.handler != null)
            {
                this.handler.DatabaseProgressEvent -= this.DatabaseHandlerProgressEvent;
                ((IDisposable)this.handler).Dispose();
            }
        }
    }
}
