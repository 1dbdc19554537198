/*
 * Holds default settings for editing tools: slider ranges, hue-keyed saturation and value lookups,
 * layer opacity bounds and the default list of basic color corrections. That list is built once,
 * lazily, through a replaceable factory. When no factory is set,
 * GetDefaultBasicColorCorrectionList asks the native image core for predefined slices and appends
 * one Basic-type correction. The Lazy calls the factory property on first read of
 * Default8SliceBasicCorrection, so a custom factory must be assigned before that read. Index
 * helpers pick the last local or non-local correction in a list.
 */
namespace ALLATO.Core;

using System;
using System.Linq;
using ALLATO.Common;
using ALLATO.Common.OpenCore;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

using ALLATO.Core.ColorCorrections;
using ALLATO.Framework.BasicStructures;
using ImgCore;

public static class ToolDefaults
{
    public const int IndexNone = -1;

    public class ColorEditor
    {
        public const int SkinToneCorrectionCount = 1;
        /// <summary>
        /// Built on the first read of Default8SliceBasicCorrection and cached from then on;
        /// changing the factory afterwards does not affect it.
        /// </summary>
        [NotNull]
        static readonly Lazy<ColorCorrectionList> s_default8SliceBasicCorrection =
            new Lazy<ColorCorrectionList>(() => DefaultBasicColorCorrectionListFactory.Invoke());

        /// <summary>
        /// Stays null until a caller assigns a factory; the property getter then falls back to
        /// GetDefaultBasicColorCorrectionList.
        /// </summary>
        private static Func<ColorCorrectionList> s_defaultBasicCorrectionFactory;

        public const int DefaultColorsCount = 9;

        /// <summary>
        /// Both selected-index defaults are always IndexNone (-1).
        /// </summary>
        public static int SelectedAdvancedColorCorrectionIndex => IndexNone;
        public static int SelectedMaxSmoothColorCorrectionIndex => IndexNone;
        #region colors slider ranges of values

        /// <summary>
        /// Basic lightness keeps a separate slider range (-50..50) that is ten times wider than its
        /// value range (-5..5).
        /// </summary>
        public static readonly MinMax<float> BasicSmoothnessMinMax = new MinMax<float>(1f, 29.1f);
        public static readonly MinMax<float> BasicHueMinMax = new MinMax<float>(-30f, 30f);
        public static readonly MinMax<float> BasicSaturationMinMax = new MinMax<float>(-80f, 80f);
        public static readonly MinMax<float> BasicLightnessMinMax = new MinMax<float>(-5f, 5f);
        public static readonly MinMax<float> BasicLightnessSliderMinMax = new MinMax<float>(-50f, 50f);
        public static readonly MinMax<float> MaxSmoothSatBlendMinMax = new MinMax<float>(0f, 100f);
        public static readonly MinMax<float> MaxSmoothSaturationMinMax = new MinMax<float>(-100f, 200f);
        #endregion

        #region Lookups
        /// <summary>
        /// Each lookup holds eight HSV anchors, with hues running from 30 to 360.
        /// </summary>
        public static readonly ISaturationAndValueLookup PatchesSaturationLightnessLookup = new DefaultSaturationAndValueLookup(new[]
        {
            new ColorHSV(30, 0.75f, 0.8f),
            new ColorHSV(60, 0.67f, 0.75f),
            new ColorHSV(120, 0.67f, 0.68f),
            new ColorHSV(180, 0.67f, 0.75f),
            new ColorHSV(240, 0.69f, 0.81f),
            new ColorHSV(280, 0.71f, 0.7f),
            new ColorHSV(320, 0.63f, 0.76f),
            new ColorHSV(360, 0.67f, 0.75f),
        });

        /// <summary>
        /// Shares hues and saturations with the low table below but has a higher value at every
        /// hue, e.g. 0.64 against 0.37 at hue 30.
        /// </summary>
        public static readonly ISaturationAndValueLookup SlidersSaturationValueLookupHigh = new DefaultSaturationAndValueLookup(new[]
        {
            new ColorHSV(30, 0.75f, 0.64f),
            new ColorHSV(60, 0.67f, 0.56f),
            new ColorHSV(120, 0.67f, 0.53f),
            new ColorHSV(180, 0.67f, 0.56f),
            new ColorHSV(240, 0.57f, 0.84f),
            new ColorHSV(280, 0.71f, 0.7f),
            new ColorHSV(320, 0.63f, 0.76f),
            new ColorHSV(360, 0.67f, 0.63f),
        });

        public static readonly ISaturationAndValueLookup SlidersSaturationValueLookupLow = new DefaultSaturationAndValueLookup(new[]
        {
            new ColorHSV(30, 0.75f, 0.37f),
            new ColorHSV(60, 0.67f, 0.3f),
            new ColorHSV(120, 0.67f, 0.27f),
            new ColorHSV(180, 0.67f, 0.3f),
            new ColorHSV(240, 0.57f, 0.69f),
            new ColorHSV(280, 0.71f, 0.43f),
            new ColorHSV(320, 0.63f, 0.38f),
            new ColorHSV(360, 0.67f, 0.37f),
        });
        #endregion
        
        public static ColorCorrectionList Default8SliceBasicCorrection => s_default8SliceBasicCorrection.Value;
        
        public static Func<ColorCorrectionList> DefaultBasicColorCorrectionListFactory
        {
            // The getter is private, so outside code can only replace the factory; assigning null
            // restores the native-backed default.
            private get => s_defaultBasicCorrectionFactory ?? GetDefaultBasicColorCorrectionList;
            set => s_defaultBasicCorrectionFactory = value;
        }

        public static int GetDefaultBasicCorrectionIndex([CanBeNull] ColorCorrectionList argCorrections)
        {
            return GetLastBasicColorCorrectionIndex(argCorrections, true);
        }

        public static int GetDefaultLocalBasicColorCorrectionIndex([CanBeNull] ColorCorrectionList argCorrections)
        {
            return GetLastBasicColorCorrectionIndex(argCorrections, false);
        }

        /// <summary>
        /// Scans from the end for the last entry whose IsLocal differs from argGlobal: a non-local
        /// one when argGlobal is true, a local one when it is false. If nothing matches, it still
        /// returns Length - 1, so an empty list gives -1 and an unmatched list gives its last
        /// index. Example: with IsLocal [true, true, false], argGlobal true returns 2 and argGlobal
        /// false returns 1.
        /// </summary>
        private static int GetLastBasicColorCorrectionIndex([CanBeNull] ColorCorrectionList argCorrections, bool argGlobal)
        {
            if (argCorrections is null)
            {
                return IndexNone;
            }

            for(int index = argCorrections.Length - 1; index >= 0; index--) 
            {
                if ( (argCorrections[index].IsLocal ^ argGlobal) ) 
                {
                    return index;
                }
            }

            return argCorrections.Length - 1;
        }

        public static ColorCorrectionList GetDefaultBasicColorCorrectionList()
        {
            // In unit test mode the native call is skipped and the empty list is returned.
            if ( ColorCorrectionList.UnitTestMode ) 
            {
                return ColorCorrectionList.Empty;
            }

            OC_ColorCorrectionList oc_colorCorrectionList = new OC_ColorCorrectionList();
            // The native call fills the struct by reference, and only the first count entries of
            // its corrections array are used.
            ImgCoreDll.ColorCorrection_GetPredefinedSlices(ref oc_colorCorrectionList);
            var correctionsList = oc_colorCorrectionList.corrections.Take((int)oc_colorCorrectionList.count).Select(x => new ColorCorrection(x, true));
            ColorCorrection globalColorCorrection = new ColorCorrection(ColorCorrection.CorrectionType.Basic);
            // The Basic-type correction is appended after all slices, so it takes the last index.
            return ColorCorrectionList.CreateNewList(correctionsList.Concat(new[] {globalColorCorrection}));
        }
    }

    /// <summary>
    /// Layer opacity runs from 0 to 100, and the default LayerOpacity equals the maximum.
    /// </summary>
    public class LocalAdjustments
    {
        public const float LayerOpacityMin = 0f;
        public const float LayerOpacityMax = 100f;
        public const float LayerOpacity = 100f;
    }
}
