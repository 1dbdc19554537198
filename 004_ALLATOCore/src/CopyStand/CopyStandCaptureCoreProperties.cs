/*
 * Names a copy stand's core property strings as constants and maps integer attribute codes to
 * those names in one static dictionary, so a code received from outside can be turned into the
 * core's property name by lookup.
 */
using System.Collections.Generic;

namespace ALLATO.Core.CopyStand
{
    /// <summary>
    /// Class consisting of CopyStandCapture core dictionary mappings. Provides a V16 May 2024 hardcoded mappings for copystand param keys.
    /// </summary>
    public class CopyStandCaptureCoreProperties
    {
        /// <summary>
        /// The dictionary below refers to these constants instead of repeating the literals, so
        /// each name is spelled in one place and a change here carries into the mapping.
        /// </summary>
        public const string CurrentPositionProperty = "CurrentPosition";
        public const string CurrentPPIProperty = "CurrentPPI";
        public const string EnablePPIInterpolationProperty = "EnablePPIInterpolation";
        public const string HardStopLowerProperty = "HardStopLower";
        public const string HardStopUpperProperty = "HardStopUpper";
        public const string PositiveDirectionProperty = "PositiveDirection";
        public const string PPIPoint1Property = "PPIPoint1";
        public const string PPIPoint2Property = "PPIPoint2";
        public const string ZeroPositionProperty = "ZeroPosition";
        public const string SpeedFastProperty = "SpeedFast";
        public const string SpeedSlowProperty = "SpeedSlow";
        public const string TargetPositionProperty = "TargetPosition";
        public const string TargetPPIProperty = "TargetPPI";
        public const string VirtualStopLowerProperty = "VirtualStopLower";
        public const string VirtualStopUpperProperty = "VirtualStopUpper";
        public const string CalibratedProperty = "Calibrated";
        public const string MovingProperty = "Moving";
        /// <summary>
        /// SelectedUnits has no entry in the mapping, so a code lookup never yields this name; it
        /// is reachable only through the constant.
        /// </summary>
        public const string SelectedUnitsProperty = "SelectedUnits";

        /// <summary>
        /// Static dictionary of V16 CopyStandCapture properties, key values referencing to UIM attribute values and values are the matching property strings used within the core.
        /// </summary>
        public static Dictionary<int, string> CaptureCoreCopyStandPropertiesMapping = new Dictionary<int, string>() {
            { 20447333, CurrentPositionProperty },
            { 20447335, CurrentPPIProperty },
            { 20447312, EnablePPIInterpolationProperty },
            { 20447255, HardStopLowerProperty },
            { 20447254, HardStopUpperProperty },
            { 20447253, PositiveDirectionProperty },
            { 20447313, PPIPoint1Property },
            { 20447314, PPIPoint2Property },
            { 20447252, ZeroPositionProperty },
            { 20447265, SpeedFastProperty },
            { 20447264, SpeedSlowProperty },
            { 20447334, TargetPositionProperty },
            { 20447336, TargetPPIProperty },
            { 20447263, VirtualStopLowerProperty },
            { 20447262, VirtualStopUpperProperty },
            { 20447242, CalibratedProperty },
            { 20447332, MovingProperty }
        };
    }
}
