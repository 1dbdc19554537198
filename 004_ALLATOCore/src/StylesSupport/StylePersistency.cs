using System.IO.Compression;
using System.Diagnostics;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper.Automation;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.StylesSupport
{
    /// <summary>
    /// Saves and loads library looks as text, keeping brush looks apart from full looks with
    /// layers.
    /// </summary>
    public static class StylePersistency
    {
        #region Write Styles

        /// <summary>
        /// Writes the style to a file.
        /// </summary>
        /// <param name="argFullPathFileName">Full path file name, including full path.</param>
        /// <param name="argStyle">The style to write.</param>
        [DebuggerStepThrough]
        public static void WriteStyleToFile(string argFullPathFileName, IStyleInLibrary argStyle)
        {
            // The whole text is built before the file is touched, so a failure while converting
            // leaves any existing file as it was.
            FileHelpers.CreateOrReplaceFileAtomically(WriteStyleToString(argStyle), argFullPathFileName);
        }

        /// <summary>
        /// Writes the style to a string.
        /// </summary>
        /// <param name="argStyle">The style to write.</param>
        internal static string WriteStyleToString(IStyleInLibrary argStyle)
        {
            string toString;
            // Brush looks are written from their single layer only; all other looks go through the
            // full look conversion with layers.
            if (argStyle.IsStyleBrush)
            {
                McSettingsPersistency.WriteBrushStyleToString(argStyle.GetMcLayer(), out toString);
            }
            else
            {
                var mcStyle = StyleConverter.ToMcStyle(argStyle);
                McSettingsPersistency.WriteStyleWithLayersToString(mcStyle, out toString);
            }
            return toString;
        }
        #endregion Write Styles

        #region Read Styles

        /// <summary>
        /// Reads the braush style from a string.
        /// </summary>
        /// <param name="argFileContent">Content of the arg file.</param>
        /// <param name="argSettingsFileName">Name of the arg settings file.</param>
        internal static McVariantLayer ReadStyleBrushLayerFromString(string argFileContent, string argSettingsFileName)
        {
            McVariantLayer layer;
            // Brush looks must be read back with this loader, matching how WriteBrushStyleToString
            // wrote them.
            McSettingsPersistency.LoadBrushStyleFromString(argFileContent, argSettingsFileName, out layer);
            return layer;
        }
        #endregion Read Styles

        /// <summary>
        /// Reads the style from a file.
        /// </summary>
        /// <param name="argFileContent">Content of the arg file.</param>
        /// <param name="argSettingsFileName">Name of the arg settings file (just for error reporting).</param>
        /// <param name="argMcLocalAdjustmentsListReturned">Output local adjustments (Warp mainly)</param>
        /// <param name="argMaskDescriptorsReturned">Output of masks</param>
        /// <param name="argMcSmartAdjustmentsReturned">Output smart adjustments</param>
        /// <param name="argAIColorGradingReference">Output AI color grading reference</param>
        /// <param name="argMcAICropReferenceReturned">AI crop reference</param>
        /// <returns>McVariantLayer.</returns>
        internal static McVariantLayer ReadStyleFromString(string argFileContent, string argSettingsFileName, out McLocalAdjustmentsList argMcLocalAdjustmentsListReturned,
            out McMaskDescriptorList argMaskDescriptorsReturned, out McSmartAdjustments argMcSmartAdjustmentsReturned, out McAICropReference argMcAICropReferenceReturned,
            out McAIColorGradingReference argAIColorGradingReference)
        {
            McStyle mcStyle;
            McSettingsPersistency.LoadStyleWithLayersFromString(argFileContent, argSettingsFileName, out mcStyle);
            // The returned layer holds the plain adjustment values; everything else comes back
            // through the out parameters.
            McVariantLayer layer = mcStyle.GetAdjustmentsValues();
            argMcLocalAdjustmentsListReturned = mcStyle.GetLALayers();
            argMaskDescriptorsReturned = mcStyle.GetMaskDescriptors();
            McSmartAdjustments smartAjustments = mcStyle.GetSmartAdjustments();
            // Test for invalidly converted files
            if (smartAjustments != null)
            {
                // A look that fails this check still loads, but with no automatic adjustments, so
                // callers must expect a null value here. The file name is passed only for the
                // check's reporting.
                if (!SmartAdjustmentsCalculator.IsSmartAdjustmentsByteArrayValid(smartAjustments.GetAdjustmentsDescription(), "ReadStyleFromString reading " + argSettingsFileName))
                    smartAjustments = null;
            }

            // Null either when the file had no automatic adjustments or when they were dropped
            // above.
            argMcSmartAdjustmentsReturned = smartAjustments;
            argMcAICropReferenceReturned = mcStyle.GetAICropReference();
            argAIColorGradingReference = mcStyle.GetAIColorGradingReference();
            return layer;
        }
    }
}
