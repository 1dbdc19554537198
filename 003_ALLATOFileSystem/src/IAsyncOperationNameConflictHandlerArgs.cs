/*
 * Arguments for a name conflict: the handler reads the conflict details and answers through the
 * settable response, resolved path and replacement transaction members.
 */
namespace ALLATO.FileSystem {
    using ALLATO.FileSystem.Enums;

    public interface IAsyncOperationNameConflictHandlerArgs : IAsyncOperationHandlerArgs, IAsyncOperationAffectedItemsDetails
    {
        NameConfilctItemType ConflictedItemType { get; }

        NameConflictHandlerResult HandlerResponse { get; set; }

        string ResolvedPath { get; set; }

        bool CanReplaceTransaction { get; }

        bool SupportsAutoRename { get; }

        IFileSystemTransaction ReplacementTransaction { get; set; }

        bool PerformSilent { get; }
    }

}
