/*
 * Defines the DbResult status codes that database operations report. The database handler's check,
 * fix and migration methods turn engine results and exceptions into these values, with Ok for
 * success and Error as the general failure.
 */
namespace ALLATO.Core.ModelEntities
{
    public class ModelEntitiesErrors
    {
        public enum DbResult
        {
            /// <summary>
            /// Ok is the first member, so it is the enum's default value, zero.
            /// </summary>
            Ok,
            Error,
            DatabaseNotFound,
            DatabaseAlreadyExists,
            CouldNotCreateDatabaseFile,
            DatabaseIsNotReady,
            DataBaseAlreadyOpen,
            DatabaseNeedsUpgrade,
            DatabaseNeedsMigration,
            OperationCanceled,
            DatabaseMissingVersionTableProbablyMacVersion,
            DatabaseLockedByOtherUser,
            DatabaseNeedsFixing,
            MigrationNotForCatalogs,
            DocumentFullyOpenAndRunning,
            DatabaseAlreadyExistsCannotCreateSession,
            DatabaseAlreadyExistsCannotCreateCatalog,
            DatabaseVersionIsNotSupportedCannotOpen,
            NoLicenceForThisDatabaseType,
            DatabaseIsReadOnly,
            DatabaseOnReadOnlyDrive,
        }
    }
}
