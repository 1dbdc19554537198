/*
 * Counts picking interactions and records the picked-images state as usage data.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.UserAnalytics;

public interface IImportPickingUserAnalytics
{
    void IncUserInteractions();
    void TrackFeature([NotNull] IPickedImages argPickedImages);
}
