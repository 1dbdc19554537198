/*
 * Start and Stop bracket an import, and TrackFeature records its non-null arguments and results.
 */
using ALLATO.Core.Import.Statistics;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.UserAnalytics;

public interface IImportPerformanceUserAnalytics
{
    void Start();
    void Stop();

    void TrackFeature([NotNull] ImportArgs argImportArgs,
                      [NotNull] ImportResults argImportResult);
}
