/*
 * Holds a match-look reference as read back from the model-core wrapper: the reference bitmaps,
 * one on/off flag for each color adjustment, and a float Impact. All values are set once in the
 * constructor, and the setters are private, so code outside the class can only read them.
 */
using System.Collections.Generic;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core.Presets
{
    public class MatchLookPresetModel
    {
        /// <summary>
        /// Impact is the only non-bool parameter and comes last. Since the bool parameters can be
        /// swapped without a compile error, any change to their order must be repeated in
        /// ConvertMcAIColorGradeReferenceToMatchLookModel.
        /// </summary>
        public MatchLookPresetModel(IEnumerable<ImageCoreBitmap> argBitmaps, bool argExposure, bool argWhiteBalance, bool argContrast, bool argBrightness, bool argHdrHighlightsAndShadows, bool argHdrWhitesAndBlacks, bool argLevelsInput, bool argLumaCurve, bool argSaturation, bool argBasicColorEditor, bool argBw, bool argColorBalanceMaster, bool argColorBalanceSMH, bool argColorChannelCurves, float argImpact)
        {
            Bitmaps = argBitmaps;
            Exposure = argExposure;
            WhiteBalance = argWhiteBalance;
            Contrast = argContrast;
            Brightness = argBrightness;
            HdrHighlightsAndShadows = argHdrHighlightsAndShadows;
            HdrWhitesAndBlacks = argHdrWhitesAndBlacks;
            Impact = argImpact;
            LevelsInput = argLevelsInput;
            LumaCurve = argLumaCurve;
            Saturation = argSaturation;
            BasicColorEditor = argBasicColorEditor;
            Bw = argBw;
            ColorBalanceMaster = argColorBalanceMaster;
            ColorBalanceSMH = argColorBalanceSMH;
            ColorChannelCurves = argColorChannelCurves;
        }

        public bool Exposure { get; private set; }

        public bool WhiteBalance { get; private set; }

        public bool Contrast { get; private set; }

        public bool Brightness { get; private set; }

        public bool HdrHighlightsAndShadows { get; private set; }

        public bool HdrWhitesAndBlacks { get; private set; }

        public float Impact { get; private set; }

        public bool LevelsInput { get; private set; }

        public bool LumaCurve { get; private set; }

        public bool Saturation { get; private set; }

        public bool BasicColorEditor { get; private set; }

        public bool Bw { get; private set; }

        public bool ColorBalanceMaster { get; private set; }

        public bool ColorBalanceSMH { get; private set; }

        public bool ColorChannelCurves { get; private set; }

        /// <summary>
        /// Stores the sequence as given. When it comes from MatchLookHelper it is lazy and decodes
        /// the TIFF frames again on each enumeration.
        /// </summary>
        public IEnumerable<ImageCoreBitmap> Bitmaps { get; private set; }
    }
}
