// Stand-in for the image engine's multi-shot sequence kinds (enMultiShotType), which
// ImageCoreI18N compares by number with the model engine's McMultiShotType: each takes the
// number of the McMultiShotType value of the same name, so the two agree.
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Common.ImageCore
{
    public enum enMultiShotType
    {
        enMultiShotTypeShutterTimeBracketing = (int)McMultiShotType.ShutterTimeBracketing,
        enMultiShotTypeApertureBracketing = (int)McMultiShotType.ApertureBracketing,
        enMultiShotTypeIsoBracketing = (int)McMultiShotType.IsoBracketing,
        enMultiShotTypeHyperFocalShot = (int)McMultiShotType.HyperFocalShot,
        enMultiShotTypeTimeLapse = (int)McMultiShotType.TimeLapse,
        enMultiShotTypeHighDynamicRange = (int)McMultiShotType.HighDynamicRange,
        enMultiShotTypeFocusStacking = (int)McMultiShotType.FocusStacking,
    }
}
