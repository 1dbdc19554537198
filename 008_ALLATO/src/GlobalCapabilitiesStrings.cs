/*
 * Names capability features as string constants. Each value matches its constant's name except for
 * MultipleDocumentsFeature and SpotRemovalFeature. Because these are const, every assembly that
 * references them compiles the value in. A changed value therefore reaches those assemblies only
 * when they are rebuilt, and a key already stored elsewhere stops matching.
 */
namespace ALLATO
{
    /// <summary>
    /// Helper to centralize some conditions after the latest AccessWriter2 changes.
    /// </summary>
    /// <remarks>
    /// None of these should be referenced, instead you can refer to GlobalCapabilities.Current.CapabilityFeature to get a grasp of what is available
    /// </remarks>
    public class GlobalCapabilitiesStrings
    {
        /// <summary>
        /// This is a key of its own; nothing in this class links it to the vendor tethering keys
        /// further down, so each is a separate string.
        /// </summary>
        public const string TetheredFeature = "TetheredFeature";        
        public const string DSLRFeature = "DSLRFeature";
        /// <summary>
        /// The name and the value share the spelling Cutomizable, so code that matches on the text
        /// must use it as written.
        /// </summary>
        public const string CutomizableInspectorToolsFeature = "CutomizableInspectorToolsFeature";
        public const string CustomizableWorkspacesFeature = "CustomizableWorkspacesFeature";
        public const string RunInPrivilegedModeFeature = "RunInPrivilegedModeFeature";
        public const string RunInDebugModeFeature = "RunInDebugModeFeature";
        public const string RunBetaAsReleaseFeature = "RunBetaAsReleaseFeature";
        /// <summary>
        /// The value is "MultipleSessionsFeature", not the constant's name, so any lookup or stored
        /// setting keyed by text must use that spelling. It is still distinct from the
        /// "SessionsFeature" value below.
        /// </summary>
        public const string MultipleDocumentsFeature = "MultipleSessionsFeature";
        public const string CatalogsFeature = "CatalogsFeature";
        public const string SessionsFeature = "SessionsFeature";
        public const string RecipesRelatedToolsFeature = "RecipesRelatedToolsFeature";
        public const string SelectiveColorToolFeature = "SelectiveColorToolFeature";
        public const string SkinToneToolFeature = "SkinToneToolFeature";
        public const string ExternalViewerFeature = "ExternalViewerFeature";
        public const string StylesFeature = "StylesFeature";
        public const string LensCorrectionFeature = "LensCorrectionFeature";
        public const string LensMovementsFeature = "LensMovementsFeature";
        public const string LCCFeature = "LCCFeature";
        public const string GridGuidsFeature = "GridGuidsFeature";
        public const string ProofProfileFeature = "ProofProfileFeature";
        public const string RenderingIntentFeature = "RenderingIntentFeature";
        public const string ClarityToolFeature = "ClarityToolFeature";
        public const string ColorBalanceToolFeature = "ColorBalanceToolFeature";
        public const string MoireToolFeature = "MoireToolFeature";
        public const string OverlayToolFeature = "OverlayToolFeature";
        public const string CMYKFeature = "CMYKFeature";
        public const string GrayFeature = "GrayFeature";
        public const string CanonTetheredFeature = "CanonTetheredFeature";
        public const string NikonTetheredFeature = "NikonTetheredFeature";
        public const string LeafPROTetheredFeature = "LeafPROTetheredFeature"; // LiveView
        public const string LeafDBTetheredFeature = "LeafDBTetheredFeature"; // Lens Control
        public const string ExpressionMediaFeature = "ExpressionMediaFeature";
        public const string PackageFormatFeature = "PackageFormatFeature";
        public const string LocalizationFeature = "LocalizationFeature";
        public const string RGBCurvesFeature = "RGBCurvesFeature";
        public const string RGBLevelsFeature = "RGBLevelsFeature";
        public const string FocusToolFeature = "FocusToolFeature";
        public const string ProductRegistrationFeature = "ProductRegistrationFeature";
        public const string VignettingToolFeature = "VignettingToolFeature";
        /// <summary>
        /// The value reads "SportRemovalFeature", so text matching must use that string, and
        /// renaming the constant alone does not change what is compared.
        /// </summary>
        public const string SpotRemovalFeature = "SportRemovalFeature";
        public const string FocusMaskFeature = "FocusMaskFeature";
        public const string AdvancedColorEditorFeature = "AdvancedColorEditorFeature";
        public const string AdvancedNoiseFeature = "AdvancedNoiseFeature";
        public const string KeystoneFeature = "KeystoneFeature";
        public const string PrintFeature = "PrintFeature";
        public const string BlackWhiteToolFeature = "BlackWhiteToolFeature";
        /// <summary>
        /// This is a separate key from BlackWhiteToolFeature; the two strings differ, so having one
        /// key does not imply the other.
        /// </summary>
        public const string BlackWhiteToolSplitTonesFeature = "BlackWhiteToolSplitTonesFeature";
        public const string ColorReadoutsFeature = "ColorReadoutsFeature";
        public const string LocalAdjustmentsFeature = "LocalAdjustmentsFeature";
        public const string CapturePilotFeature = "CapturePilotFeature";
        /// <summary>
        /// The value keeps the mixed-case spelling OpenCl, so a case-sensitive comparison against
        /// "OpenCLFeature" would not match.
        /// </summary>
        public const string OpenClFeature = "OpenClFeature";
        public const string CustomizableToolDefaultsFeature = "CustomizableToolDefaultsFeature";
        public const string CorrespondenceFeature = "CorrespondenceFeature";
        public const string BatchQueueFeature = "BatchQueueFeature";
        public const string ProofMarginFeature = "ProofMarginFeature";
        public const string AdvancedRecipesFeature = "AdvancedRecipesFeature";
        /// <summary>
        /// Because these are compile-time constants, they can serve as case labels in a switch on a
        /// feature string.
        /// </summary>
        public const string WatermarkRecipesFeature = "WatermarkRecipesFeature";
    }
}
