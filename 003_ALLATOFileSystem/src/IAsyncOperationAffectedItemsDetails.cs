/*
 * Names the items an asynchronous operation touches: master source, affected source, destination.
 */
namespace ALLATO.FileSystem {
    public interface IAsyncOperationAffectedItemsDetails
    {
        string TransactionMasterSourceItem { get; }

        string AffectedItemSource { get; }

        string AffectedItemDestination { get; }
    }
}
