/*
 * Lists processing engine versions, where release values are the version times 100 (Version 10 is
 * 1000) and debug variants take 1 to 9. Later members add second names for the same values.
 */
using ALLATO.Framework;

namespace ALLATO.Common.ImageCore
{
    public enum ProcessingEngine
    {
        /// <summary>
        /// Release engines are declared newest first, but declaration order has no effect because
        /// every value is explicit.
        /// </summary>
        [EnumDescription("Version 10 (Release)")]
        BriviVel10 = 1000,
        [EnumDescription("Version 9 (Release)")]
        BriviVel9 = 900,
        [EnumDescription("Version 8 (Release)")]
        BriviVel8 = 800,
        [EnumDescription("Version 7 (Release)")]
        BriviVel7 = 700,
        [EnumDescription("Version 6 (Release)")]
        BriviVel6 = 600,
        [EnumDescription("Version 6 (Debug)")]
        DebugVersion6 = 1,
        [EnumDescription("Version 7 (Debug)")]
        DebugVersion7 = 2,
        [EnumDescription("Edge Adaptive Hybrid (Debug)")]
        DebugEdgeAdaptiveHybrid = 3,
        [EnumDescription("Edge Adaptive (Debug)")]
        DebugEdgeAdaptive = 4,
        [EnumDescription("Hardware 3 (Debug)")]
        DebugHardware3 = 5,
        [EnumDescription("AHD (Debug)")]
        DebugAHD = 6,
        [EnumDescription("Raw CFA (Debug)")]
        DebugRawCFA = 7,
        [EnumDescription("Bilinear (Debug)")]
        DebugBilinear = 8,
        [EnumDescription("Quick (Debug)")]
        DebugQuick = 9,
        [EnumDescription("Version 11 (Release)")]
        engine1100 = 1100,
        [EnumDescription("Version 12 (Release)")]
        engine1200 = 1200,
        /// <summary>
        /// current is Version 13 with value 1300, and engine2400 after it carries no
        /// EnumDescription.
        /// </summary>
        [EnumDescription("Version 13 (Release)")]
        current = 1300,
        engine2400 = 2400,
        // The names the model engine's CoProcessingEngine pairs them with.
        engine1 = DebugVersion6,
        engine2 = DebugVersion7,
        engine3 = DebugEdgeAdaptiveHybrid,
        engine4 = DebugEdgeAdaptive,
        engine5 = DebugHardware3,
        engine6 = DebugAHD,
        engine7 = DebugRawCFA,
        engine8 = DebugBilinear,
        engine9 = DebugQuick,
        engine600 = BriviVel6,
        engine700 = BriviVel7,
        engine800 = BriviVel8,
        engine900 = BriviVel9,
        engine1000 = BriviVel10
    }
}
