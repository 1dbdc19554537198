/*
 * Queue contract with a change event, a variant membership test and a non-null Guid snapshot.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.DestinationProcessing;

public interface IDeveloperTaskQueue
{
    event EventHandler QueueChanged;

    bool ContainsVariant(IVariant argVariant);

    [NotNull]
    Guid[] CreateSnapshot();
}
