/*
 * Works out the output size of an exported image from its source pixel size and the destination's
 * scaling settings, in pixels and in a physical unit, and records whether the scale had to be
 * clamped. The constructors turn the settings into one target width and height and pass them to
 * Init. Init sets the scale limits, converts the resolution to dots per chosen unit when needed,
 * and dispatches to a width, height or box fitting routine. These routines write Scale, the pixel
 * size, the unit size and the clamp flags, which the text getters, GetIsValidScale and
 * EstimateFileSize read afterwards. ScaleCalcHelpers picks the source dimensions from a variant's
 * canvas or crop and, for quick-proof output, replaces the settings with a pixel fit into the
 * preview proxy size.
 */
using System;
using System.Drawing;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;
using GARTARO.ModelCoreWrapper;
using ImgCore;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.DestinationProcessing
{
    /// <summary>
    /// All results are computed in the constructor. The result properties have private setters, but
    /// the three clamp flags are public fields that callers can overwrite.
    /// </summary>
    public class ScaleCalc
    {
        /// <summary>
        /// Bounds for Scale. Init copies them into ScaleMin and ScaleMax at the start of every
        /// calculation; the upper bound may then be lowered to 1.
        /// </summary>
        public const float IC_MIN_SCALE = 0.01f;
        public const float IC_MAX_SCALE = 2.5f;

        /// <summary>
        /// Unit of the incoming resolution. EqualizePpu reads it together with MeasurementUnit to
        /// rescale the resolution.
        /// </summary>
        private ResolutionUnit m_resUnit;

        /// <summary>
        /// Unit of ScaledWidth, ScaledHeight and the target sizes. With Pix these equal the pixel
        /// sizes.
        /// </summary>
        public ScalingUnit MeasurementUnit { get; private set; }

        /// <summary>
        /// Bounds used by the current calculation. The fitting routines clamp against these, not
        /// against the constants.
        /// </summary>
        private double ScaleMax { get; set; }
        private double ScaleMin { get; set; }

        /// <summary>
        /// Output size in whole pixels: the source size times Scale, rounded. An unclamped pixel
        /// fit instead takes the truncated target value for the fitted side.
        /// </summary>
        public int ScaledPixelWidth { get; private set; }
        public int ScaledPixelHeight { get; private set; }


        /// <summary>
        /// Output size in MeasurementUnit. For physical units, the side derived from the other side
        /// is rounded to two decimals.
        /// </summary>
        public double ScaledWidth { get; private set; }
        public double ScaledHeight { get; private set; }
        public double Scale { get; private set; }

        /// <summary>
        /// Set when Scale was clamped, or during box fitting when the fitted width came out smaller
        /// than the box width.
        /// </summary>
        public bool WidthClamped;

        /// <summary>
        /// Mirror of WidthClamped for the height.
        /// </summary>
        public bool HeightClamped;

        /// <summary>
        /// Set only when a fitting routine forced Scale to ScaleMin or ScaleMax. The Percent path
        /// never assigns it, so it stays false there.
        /// </summary>
        public bool ScaleClamped;

        /// <summary>
        /// Rounds each crop side separately with Math.Round's default midpoint-to-even rule, so a
        /// width of 1999.5 becomes 2000 and 2000.5 also becomes 2000.
        /// </summary>
        public static Size CropFToSizeRound(CropRectangle argCrop)
        {
            return new Size
            (
                (int)Math.Round(argCrop.Width),
                (int)Math.Round(argCrop.Height)
            );
        }


        /// <summary>
        /// True when the destination's file type is QuickProof. Only the settings constructor
        /// assigns it; when true, the text getters prefix a tilde.
        /// </summary>
        private bool IsQuickProof { get; }

        /// <summary>
        /// argScale is a percentage. argToWidth and argToHeight are in argMesUnit; argResolution is
        /// in argResUnit.
        /// </summary>
        public ScaleCalc(
            ScalingMethod argScaleTo,
            ResolutionUnit argResUnit,
            ScalingUnit argMesUnit,
            int argWidth,
            int argHeight,
            double argResolution,
            double argScale,
            bool argNeverUpscale,
            double argToWidth,
            double argToHeight)
        {
            Init(argScaleTo, argResUnit, argMesUnit, argWidth, argHeight, argResolution, argScale, argNeverUpscale, argToWidth, argToHeight);
        }

        public ScaleCalc(Size argSize, IDestinationProcessingSettings argDestination)
        {
            // Without settings, the output is 100 percent in pixels, i.e. the source size
            // unchanged. The 300 DPI resolution is unused on that path, and IsQuickProof stays
            // false.
            if (argDestination == null)
            {
                Init(ScalingMethod.Percent, ResolutionUnit.DotsPerInch, ScalingUnit.Pix, argSize.Width, argSize.Height, 300, 100, false, 1, 1);
                return;
            }

            IsQuickProof = argDestination.FileType == FileFormat.QuickProof;

            double toWidth;
            double toHeight;
            // Each method keeps its target in a different settings property, so this switch
            // gathers them into one width/height pair. Longest and Shortest put the same edge
            // length in both, because Init reads only one of them, depending on the orientation.
            switch (argDestination.ScaleType)
            {
                case ScalingMethod.PixBySize:
                    toWidth = argDestination.ScaleSize.Width;
                    toHeight = argDestination.ScaleSize.Height;
                    break;
                case ScalingMethod.Longest:
                    toWidth = toHeight = argDestination.ScaleLongEdge;
                    break;
                case ScalingMethod.Shortest:
                    toWidth = toHeight = argDestination.ScaleShortEdge;
                    break;
                case ScalingMethod.Proportional:
                    toWidth = argDestination.ScaleWidthByHeight.Width;
                    toHeight = argDestination.ScaleWidthByHeight.Height;
                    break;
                // Percent, PixByWidth and PixByHeight read the plain width and height settings.
                // Percent then ignores both and uses ScaleFixed instead.
                default:
                    toWidth = argDestination.ScaleWidth;
                    toHeight = argDestination.ScaleHeight;
                    break;
            }

            Init(argDestination.ScaleType, argDestination.ResolutionUnit, argDestination.ScaleUnit, argSize.Width, argSize.Height, argDestination.Resolution, argDestination.ScaleFixed, argDestination.NeverUpscale, toWidth, toHeight);
        }

        /// <summary>
        /// Turns a fixed output size into an integer ratio. It multiplies by 100 for CM and IN, by
        /// 10 for MM, and by 1 otherwise, so 10.5 × 14.8 cm gives 1050:1480 before rounding to
        /// integers.
        /// </summary>
        public static Rational GetFixedSizeAspectRatio(ScalingUnit argScaleUnit, SizeF argScaleSize)
        {
            var coef = 1.0f;
            switch (argScaleUnit)
            {
                case ScalingUnit.CM:
                case ScalingUnit.IN:
                    coef = 100.0f;
                    break;
                case ScalingUnit.MM:                    
                    coef = 10.0f;
                    break;
            }

            return new Rational((int)Math.Round(argScaleSize.Width * coef, 0), (int)Math.Round(argScaleSize.Height * coef, 0));
        }

        /// <summary>
        /// Overwrites Scale and the sizes on every call, but the clamp flags are only assigned
        /// inside the fitting routines. A method value without a case leaves every result at its
        /// default of zero.
        /// </summary>
        private void Init(
            ScalingMethod argScaleTo,
            ResolutionUnit argResUnit,
            ScalingUnit argMesUnit,
            int argWidth,
            int argHeight,
            double argResolution,
            double argScale,
            bool argNeverUpscale,
            double argToWidth,
            double argToHeight)
        {
            ScaleMax = IC_MAX_SCALE;
            ScaleMin = IC_MIN_SCALE;
            // Never-upscale caps Scale at 1 for every method except Percent, which
            // AllowsNeverUpscale excludes. A 4000 px source asked for 6000 px therefore stays at
            // 4000 px.
            if (argNeverUpscale && argScaleTo.AllowsNeverUpscale())
            {
                ScaleMax = 1;
            } 

            m_resUnit = argResUnit;
            MeasurementUnit = argMesUnit;
            switch (argScaleTo)
            {
                case ScalingMethod.Percent:
                    // Scale is taken from the percentage without comparing it to ScaleMin or
                    // ScaleMax, so 300 percent gives Scale 3. GetIsValidScale later reports that
                    // value as invalid.
                    Scale = argScale / 100; //нормируем задаваемый масштаб
                    ScaledPixelWidth = (int)Math.Round(argWidth * Scale, 0);
                    ScaledPixelHeight = (int)Math.Round(argHeight * Scale, 0);
                    if (MeasurementUnit == ScalingUnit.Pix)
                    {
                        ScaledWidth = ScaledPixelWidth;
                        ScaledHeight = ScaledPixelHeight;
                    }
                    else
                    {
                        // Example: 50 percent of 4000×3000 at 300 DPI in CM gives 2000×1500 px.
                        // The resolution becomes about 118.11 dots per cm, so the width is 16.93
                        // and the height is 16.93 × 0.75, about 12.7.
                        EqualizePpu(ref argResolution);
                        ScaledWidth = Math.Round(ScaledPixelWidth / argResolution, 2);
                        // The height comes from the rounded width and the pixel aspect ratio, not
                        // from its own division, so both printed sides stay in the pixel
                        // proportion.
                        ScaledHeight = Math.Round(ScaledWidth * ((double)ScaledPixelHeight / ScaledPixelWidth), 2);
                    }
                    break;
                case ScalingMethod.PixByWidth:
                    if (argMesUnit == ScalingUnit.Pix)
                    {
                        ScaleToPixelWidth(argWidth, argHeight, argToWidth);
                    }
                    else
                    {
                        EqualizePpu(ref argResolution);
                        ScaleToMetricWidth(argWidth, argHeight, argToWidth, argResolution);
                    }
                    break;
                case ScalingMethod.PixByHeight:
                    if (argMesUnit == ScalingUnit.Pix)
                    {
                        ScaleToPixelHeight(argWidth, argHeight, argToHeight);
                    }
                    else
                    {
                        EqualizePpu(ref argResolution);
                        ScaleToMetricHeight(argWidth, argHeight, argToHeight, argResolution);
                    }
                    break;
                // PixBySize passes false, allowing the target box to be turned to match the
                // image's orientation. Proportional passes true, using the box exactly as given.
                case ScalingMethod.PixBySize:
                    if (argMesUnit == ScalingUnit.Pix)
                    {
                        ScaleToPixelSize(argWidth, argHeight, argToWidth, argToHeight, false);
                    }
                    else
                    {
                        EqualizePpu(ref argResolution);
                        ScaleToMetricSize(argWidth, argHeight, argToWidth, argToHeight, argResolution, false);
                    }
                    break;
                case ScalingMethod.Proportional:
                    if (argMesUnit == ScalingUnit.Pix)
                    {
                        ScaleToPixelSize(argWidth, argHeight, argToWidth, argToHeight, true);
                    }
                    else
                    {
                        EqualizePpu(ref argResolution);
                        ScaleToMetricSize(argWidth, argHeight, argToWidth, argToHeight, argResolution, true);
                    }
                    break;
                // Fits whichever side is longer. Equal sides fall to the height branch, which is
                // harmless because the constructor set both targets to the same edge length.
                case ScalingMethod.Longest:
                    if (argMesUnit == ScalingUnit.Pix)
                    {
                        if (argWidth > argHeight)
                        {
                            ScaleToPixelWidth(argWidth, argHeight, argToWidth);
                        }
                        else
                        {
                            ScaleToPixelHeight(argWidth, argHeight, argToHeight);
                        }
                    }
                    else
                    {
                        EqualizePpu(ref argResolution);
                        if (argWidth > argHeight)
                        {
                            ScaleToMetricWidth(argWidth, argHeight, argToWidth, argResolution);
                        }
                        else
                        {
                            ScaleToMetricHeight(argWidth, argHeight, argToHeight, argResolution);
                        }
                    }
                    break;
                // Fits whichever side is shorter. Equal sides again take the height branch.
                case ScalingMethod.Shortest:
                    if (argMesUnit == ScalingUnit.Pix)
                    {
                        if (argWidth < argHeight)
                        {
                            ScaleToPixelWidth(argWidth, argHeight, argToWidth);
                        }
                        else
                        {
                            ScaleToPixelHeight(argWidth, argHeight, argToHeight);
                        }
                    }
                    else
                    {
                        EqualizePpu(ref argResolution);
                        if (argWidth < argHeight)
                        {
                            ScaleToMetricWidth(argWidth, argHeight, argToWidth, argResolution);
                        }
                        else
                        {
                            ScaleToMetricHeight(argWidth, argHeight, argToHeight, argResolution);
                        }
                    }
                    break;
            }
        }




        /// <summary>
        /// Converts the resolution into dots per MeasurementUnit in place, e.g. 300 DPI with CM
        /// becomes 300 / 2.54 ≈ 118.11. When the two units already match, or MeasurementUnit is
        /// Pix, the value is left unchanged; Init only calls this for non-pixel units.
        /// </summary>
        private void EqualizePpu(ref double argResolution)
        {

            switch (m_resUnit)
            {
                case ResolutionUnit.DotsPerMillimeter:
                    switch (MeasurementUnit)
                    {
                        case ScalingUnit.CM:
                            argResolution *= 10;
                            break;
                        case ScalingUnit.IN:
                            argResolution *= 25.4;
                            break;
                    }
                    break;
                case ResolutionUnit.DotsPerCentimeter:
                    switch (MeasurementUnit)
                    {
                        case ScalingUnit.MM:
                            argResolution /= 10;
                            break;
                        case ScalingUnit.IN:
                            argResolution *= 2.54;
                            break;
                    }
                    break;
                case ResolutionUnit.DotsPerInch:
                    switch (MeasurementUnit)
                    {
                        case ScalingUnit.MM:
                            argResolution /= 25.4;
                            break;
                        case ScalingUnit.CM:
                            argResolution /= 2.54;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Example: 4000×3000 fitted to width 1000 gives Scale 0.25 and 1000×750. A target of 20000
        /// gives ratio 5, which is clamped to 2.5 (or to 1 under never-upscale), giving 10000×7500
        /// with all flags set.
        /// </summary>
        private void ScaleToPixelWidth(int argWidth, int argHeight, double argToWidth)
        {
            Scale = argToWidth / argWidth;
            // When clamped, both pixel sides are recomputed from the bounded Scale, so the
            // requested width is not met.
            if (Scale > ScaleMax)
            {
                Scale = ScaleMax;
                WidthClamped = true;
                HeightClamped = true;
                ScaleClamped = true;
                ScaledPixelWidth = (int)Math.Round(argWidth * Scale);
                ScaledPixelHeight = (int)Math.Round(argHeight * Scale);
            }
            else if (Scale < ScaleMin)
            {
                Scale = ScaleMin;
                WidthClamped = true;
                HeightClamped = true;
                ScaleClamped = true;
                ScaledPixelWidth = (int)Math.Round(argWidth * Scale);
                ScaledPixelHeight = (int)Math.Round(argHeight * Scale);
            }
            else
            {
                // The unclamped width is the target itself, truncated toward zero, rather than the
                // rounded product; only the height is rounded.
                ScaledPixelWidth = (int)argToWidth;
                ScaledPixelHeight = (int)Math.Round(argHeight * Scale);
                WidthClamped = false;
                HeightClamped = false;
                ScaleClamped = false;
            }

            // Pixel mode, so the unit size simply repeats the pixel size.
            ScaledWidth = ScaledPixelWidth;
            ScaledHeight = ScaledPixelHeight;
        }

        /// <summary>
        /// Mirror of ScaleToPixelWidth with the roles of width and height exchanged.
        /// </summary>
        private void ScaleToPixelHeight(int argWidth, int argHeight, double argToHeight)
        {
            Scale = argToHeight / argHeight;
            if (Scale > ScaleMax)
            {
                Scale = ScaleMax;
                WidthClamped = true;
                HeightClamped = true;
                ScaleClamped = true;
                ScaledPixelWidth = (int)Math.Round(argWidth * Scale);
                ScaledPixelHeight = (int)Math.Round(argHeight * Scale);
            }
            else if (Scale < ScaleMin)
            {
                Scale = ScaleMin;
                WidthClamped = true;
                HeightClamped = true;
                ScaleClamped = true;
                ScaledPixelWidth = (int)Math.Round(argWidth * Scale);
                ScaledPixelHeight = (int)Math.Round(argHeight * Scale);
            }
            else
            {
                ScaledPixelHeight = (int)argToHeight;
                ScaledPixelWidth = (int)Math.Round(argWidth * Scale);
                WidthClamped = false;
                HeightClamped = false;
                ScaleClamped = false;
            }

            ScaledWidth = ScaledPixelWidth;
            ScaledHeight = ScaledPixelHeight;
        }

        /// <summary>
        /// Fits the image inside a target box by matching one side and letting the other follow the
        /// aspect ratio.
        /// </summary>
        private void ScaleToPixelSize(int argWidth, int argHeight, double argToWidth, double argToHeight, bool argForceRatio)
        {
            // коды чуть громоздковатые, но всегда все наглядно и понятно
            var ratioTo = argToWidth / argToHeight;
            var ratioSrc = (double)argWidth / argHeight;
            if (!argForceRatio)
            {
                // When the box and the image have opposite orientations, the box sides are
                // exchanged first. Example: a 600×800 box for a 4000×3000 image becomes 800×600. A
                // ratio of exactly 1 on either side never triggers the exchange. Only the local
                // copies are changed.
                if ((ratioTo < 1 && ratioSrc > 1) || (ratioTo > 1 && ratioSrc < 1))
                {
                    var swap = argToWidth;
                    argToWidth = argToHeight;
                    argToHeight = swap;
                    ratioTo = argToWidth / argToHeight;
                }
            }
            // A box relatively wider than the image means the height is the limiting side, so it
            // fits the height. Example: 4000×3000 (1.33) into 1600×900 (1.78) gives Scale 0.3 and
            // 1200×900.
            if (ratioTo > ratioSrc)
            {
                ScaleToPixelHeight(argWidth, argHeight, argToHeight);
                // If the scale was not clamped, it still marks the width as clamped when it falls
                // short of the box, e.g. 1200 < 1600 in the example above.
                if (!WidthClamped)
                {
                    WidthClamped = ScaledWidth < argToWidth;
                }
            }
            else
            {
                // An equal ratio lands here: fitting the width then fills the box exactly.
                ScaleToPixelWidth(argWidth, argHeight, argToWidth);
                if (!HeightClamped)
                {
                    HeightClamped = ScaledHeight < argToHeight;
                }                
            }
        }

        /// <summary>
        /// Fits a physical width. The scale is the target converted to pixels over the source
        /// pixels: 10 cm at 118.11 dots/cm over 4000 px gives about 0.295. HeightClamped is not
        /// assigned here.
        /// </summary>
        private void ScaleToMetricWidth(int argWidth, int argHeight, double argToWidth, double argResolution)
        {
            ScaledWidth = argToWidth;
            Scale = argToWidth * argResolution / argWidth;
            if (Scale > ScaleMax)
            {
                Scale = ScaleMax;
                WidthClamped = true;
                // The reported width is recomputed from the bounded Scale, so it no longer equals
                // the requested width.
                ScaledWidth = (argWidth * Scale) / argResolution;
                ScaleClamped = true;
            }
            else if (Scale < ScaleMin)
            {
                Scale = ScaleMin;
                WidthClamped = true;
                ScaleClamped = true;
                ScaledWidth = (argWidth * Scale) / argResolution;
            }
            else
            {
                WidthClamped = false;
                ScaleClamped = false;
            }  

            // Pixel sizes always come from the final Scale. The derived physical height then
            // follows the rounded pixel ratio, just as in the Percent path.
            ScaledPixelWidth = (int)Math.Round(argWidth * Scale);
            ScaledPixelHeight = (int)Math.Round(argHeight * Scale);
            ScaledHeight = Math.Round(ScaledWidth * ((double)ScaledPixelHeight / ScaledPixelWidth), 2);
        }

        /// <summary>
        /// Mirror of ScaleToMetricWidth for a physical height. WidthClamped is not assigned here.
        /// </summary>
        private void ScaleToMetricHeight(int argWidth, int argHeight, double argToHeight, double argResolution)
        {
            ScaledHeight = argToHeight;
            Scale = argToHeight * argResolution / argHeight;
            if (Scale > ScaleMax)
            {
                Scale = ScaleMax;
                HeightClamped = true;
                ScaleClamped = true;
                ScaledHeight = (argHeight * Scale) / argResolution;
            }
            else if (Scale < ScaleMin)
            {
                Scale = ScaleMin;
                HeightClamped = true;
                ScaleClamped = true;
                ScaledHeight = (argHeight * Scale) / argResolution;
            }
            else
            {
                ScaleClamped = false;
                HeightClamped = false;
            }  

            ScaledPixelWidth = (int)Math.Round(argWidth * Scale);
            ScaledPixelHeight = (int)Math.Round(argHeight * Scale);
            ScaledWidth = Math.Round(ScaledHeight * ((double)ScaledPixelWidth / ScaledPixelHeight), 2);
        }

        /// <summary>
        /// Physical-unit version of ScaleToPixelSize, with the same orientation swap and side
        /// choice. Unlike the single-side metric routines, a clamp sets both side flags.
        /// </summary>
        private void ScaleToMetricSize(int argWidth, int argHeight, double argToWidth, double argToHeight, double argResolution, bool argForceRatio)
        {
            var ratioTo = argToWidth / argToHeight;
            var ratioSrc = (double)argWidth / argHeight;
            if (!argForceRatio)
            {
                if ((ratioTo < 1 && ratioSrc > 1) || (ratioTo > 1 && ratioSrc < 1))
                {
                    var swap = argToWidth;
                    argToWidth = argToHeight;
                    argToHeight = swap;
                    ratioTo = argToWidth / argToHeight;
                }
            }

            if (ratioTo > ratioSrc)
            {
                ScaledHeight = argToHeight;
                Scale = argToHeight * argResolution / argHeight;
                if (Scale > ScaleMax)
                {
                    Scale = ScaleMax;
                    HeightClamped = true;
                    ScaledHeight = (argHeight * Scale) / argResolution;
                    WidthClamped = true;
                    ScaleClamped = true;
                }
                else if (Scale < ScaleMin)
                {
                    Scale = ScaleMin;
                    HeightClamped = true;
                    ScaledHeight = (argHeight * Scale) / argResolution;
                    WidthClamped = true;
                    ScaleClamped = true;
                }
                else
                {
                    HeightClamped = false;
                    WidthClamped = false;
                    ScaleClamped = false;
                }
                ScaledPixelWidth = (int)Math.Round(argWidth * Scale);
                ScaledPixelHeight = (int)Math.Round(argHeight * Scale);
                ScaledWidth = Math.Round(ScaledHeight * ((double)ScaledPixelWidth / ScaledPixelHeight), 2);
                // As in the pixel version, an unclamped fit marks the width as short when it stays
                // under the box width.
                if (!WidthClamped)
                {
                    WidthClamped = ScaledWidth < argToWidth;
                }
            }
            else
            {
                ScaledWidth = argToWidth;
                Scale = argToWidth * argResolution / argWidth;
                if (Scale > ScaleMax)
                {
                    Scale = ScaleMax;
                    WidthClamped = true;
                    ScaleClamped = true;
                    ScaledWidth = (argWidth * Scale) / argResolution;
                    HeightClamped = true;
                }
                else if (Scale < ScaleMin)
                {
                    Scale = ScaleMin;
                    WidthClamped = true;
                    ScaleClamped = true;
                    ScaledWidth = (argWidth * Scale) / argResolution;
                    HeightClamped = true;
                }
                else
                {
                    ScaleClamped = false;
                    WidthClamped = false;
                    HeightClamped = false;
                }
                ScaledPixelWidth = (int)Math.Round(argWidth * Scale);
                ScaledPixelHeight = (int)Math.Round(argHeight * Scale);
                ScaledHeight = Math.Round(ScaledWidth * ((double)ScaledPixelHeight / ScaledPixelWidth), 2);
                // Marks the height as short when it ends up under the box height.
                if (!HeightClamped)
                {
                    HeightClamped = ScaledHeight < argToHeight;
                }
            }
        }

        /// <summary>
        /// Only Scale above ScaleMax can fail here, which after Init happens on the Percent path,
        /// e.g. 300 percent.
        /// </summary>
        public bool GetIsValidScale
        {
            get
            {
                if (Scale > ScaleMax)
                {

                    return false;
                }
                // Rejects outputs narrower than 10 pixels, such as 1 percent of a 500 px image,
                // which rounds to 5 px.
                if (ScaledPixelWidth < 10)
                {

                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Геттер масштабируемой высоты
        /// </summary>
        public string GetScaledHeightText()
        {
            // For quick-proof output the returned text has a leading tilde; otherwise the bare
            // formatted number is returned.
            if (!IsQuickProof)
            {
                return GetToTextFormatted(ScaledHeight);
            }

            return "~" + GetToTextFormatted(ScaledHeight);
        }

        /// <summary>
        /// Геттер масштабируемой ширины
        /// </summary>
        public string GetScaledWidthText()
        {
            if (!IsQuickProof)
            {
                return GetToTextFormatted(ScaledWidth);
            }

            return "~" + GetToTextFormatted(ScaledWidth);
        }

        /// <summary>
        /// IN and CM show two decimals, MM one, and pixels none, so 16.933 CM becomes "16.93".
        /// Formatting uses the current culture's decimal separator.
        /// </summary>
        private string GetToTextFormatted(double argV)
        {
            switch (MeasurementUnit)
            {
                case ScalingUnit.IN:
                case ScalingUnit.CM:
                    return $"{Math.Round(argV, 2):F2}";

                case ScalingUnit.MM:
                    return $"{Math.Round(argV, 1):F1}";

                default:
                    return $"{Math.Round(argV, 0):F0}";
            }
        }

        /// <summary>
        /// Геттер строки с единицей измерения
        /// </summary>
        public string GetMeasurementUnitString
        {
            get
            {
                // Falls back to "<>" when the unit has no text, so callers always get a non-empty
                // label.
                var unitText = DestinationProcessingSettings.ScaleUnitToString(MeasurementUnit);
                if (!string.IsNullOrEmpty(unitText))
                {
                    return unitText;
                }

                return "<>";
            }
        }

        /// <summary>
        /// Returns 0 when there are no settings or the file type has no image-core type.
        /// </summary>
        public uint EstimateFileSize(IDestinationProcessingSettings argDestination, int argDefaultProxyRes, bool argUseMaxQuality)
        {
            if (argDestination == null)
                return 0;

            // Quick proofs are estimated as a square TIFF of argDefaultProxyRes at quality 90,
            // ignoring the computed pixel size.
            if (argDestination.FileType == FileFormat.QuickProof )
            {
                return ImageCore.GetEstimatedFileSize(IC_FileType.ftTIFF, argDestination.ColorProfilePath, argDestination.TiffBits, 90, argDefaultProxyRes, argDefaultProxyRes);
            }

            var icFileType = DeveloperFileTypeDescriptor.GetDescriptor(argDestination.FileType).IcFileType;
            if (icFileType == null)
            {
                return 0;
            }

            // argUseMaxQuality forces quality 100 in place of the configured JPEG quality. Every
            // other format is estimated at ScaledPixelWidth × ScaledPixelHeight.
            var quality = argUseMaxQuality ? 100 : argDestination.JpegQuality;

            return ImageCore.GetEstimatedFileSize(icFileType.Value, argDestination.ColorProfilePath, argDestination.TiffBits, quality, ScaledPixelWidth, ScaledPixelHeight);
        }
    }


    /// <summary>
    /// Builds a ScaleCalc for a variant or a known size. Each overload narrows its input and hands
    /// it to the next, ending at the size-based one.
    /// </summary>
    public class ScaleCalcHelpers
    {
        [CanBeNull]
        [Pure]
        public static ScaleCalc CreateScaleCalcTakingQuickProofIntoAccount([CanBeNull] IVariant argVariant, [CanBeNull] IDestinationProcessingSettings argDestination, int argPreviewSizeInPx, ScaleByArea argScaleByArea = ScaleByArea.ActiveCrop)
        {
            // Returns null as soon as either input is null, without touching the geometry.
            if (argVariant == null || argDestination == null)
            {
                return null;
            }

            ICProcessSettings processSettings = null;
            // Process settings are fetched only for FullCrop; for every other area null is passed
            // on. The cast throws if the variant is not an ICoreVariant.
            if (argScaleByArea == ScaleByArea.FullCrop)
            {
                processSettings = ((ICoreVariant)argVariant).GetProcessSettingsNoLocalAdjLayers(true);
            }
            
            var result = CreateScaleCalcTakingQuickProofIntoAccount(VariantGeometryTransformer.FromVariant(argVariant), (ICoreImage)argVariant.Image, argDestination, argPreviewSizeInPx, argScaleByArea, processSettings);
            return result;
        }

        /// <summary>
        /// Chooses the source pixel size from the requested area and forwards it with the other
        /// inputs unchanged.
        /// </summary>
        public static ScaleCalc CreateScaleCalcTakingQuickProofIntoAccount(
            [NotNull] IVariantGeometryTransformer argGeometry,
            [CanBeNull] ICoreImage argImage,
            [CanBeNull] IDestinationProcessingSettings argDestination, 
            int argPreviewSizeInPx, 
            ScaleByArea argScaleByArea = ScaleByArea.ActiveCrop,
            ICProcessSettings argProcessSettings = null)
        {
            Size resultingImageDimensions;
            switch (argScaleByArea)
            {
                case ScaleByArea.Canvas:
                    resultingImageDimensions = Size.Round(argGeometry.CanvasSize);
                    break;
                case ScaleByArea.ActiveCrop:
                    resultingImageDimensions = ScaleCalc.CropFToSizeRound(argGeometry.CropCanvasConstrained);
                    break;
                case ScaleByArea.FullCrop:
                    // Without process settings, FullCrop falls back to the constrained active
                    // crop, the same size as the default branch.
                    if (argProcessSettings == null)
                    {
                        resultingImageDimensions = ScaleCalc.CropFToSizeRound(argGeometry.CropCanvasConstrained);
                    }
                    else
                    {
                        var fullCrop = VariantProcessCropHelper.GetFullCrop(argProcessSettings.Get(), argGeometry);
                        resultingImageDimensions = ScaleCalc.CropFToSizeRound(fullCrop);
                    }
                    break;
                default:
                    resultingImageDimensions = ScaleCalc.CropFToSizeRound(argGeometry.CropCanvasConstrained);
                    break;
            }

            return CreateScaleCalcTakingQuickProofIntoAccountSizeDefined(argImage, argDestination, argPreviewSizeInPx, resultingImageDimensions);
        }

        /// <summary>
        /// For non-quick-proof output, this goes straight to the settings constructor; a null
        /// destination yields the unscaled default calculation.
        /// </summary>
        public static ScaleCalc CreateScaleCalcTakingQuickProofIntoAccountSizeDefined([CanBeNull] ICoreImage argImage, [CanBeNull] IDestinationProcessingSettings argDestination, int argPreviewSizeInPx, Size argResultingImageDimensions)
        {
            if (argDestination != null && argDestination.FileType == FileFormat.QuickProof)
            {
                var previewImageSizeInPx = argPreviewSizeInPx;
                // The proxy box starts as a square of the preview size and is used when the proxy
                // path or handle is missing or the dimension query fails.
                var previewProxySize = new Size(previewImageSizeInPx, previewImageSizeInPx);

                var proxyPath = argImage?.ProxyPath;
                var imageHandle = argImage?.Handle?.Handle;
                if (!string.IsNullOrWhiteSpace(proxyPath) && imageHandle != null
                    && ImgCoreDll.IC_GetProxyDimensions(imageHandle, proxyPath, out var proxyWidth, out var proxyHeight) == IC_Result.resOK)
                {
                    previewProxySize = new Size(proxyWidth, proxyHeight);
                }

                // Replaces the local settings with a new object that forces a pixel Proportional
                // fit into the proxy box. Proportional uses the box without the orientation swap.
                // The caller's reference is not reassigned.
                argDestination = new DestinationProcessingSettings(argDestination, new CapabilitiesProvider())
                {
                    ScaleUnit = ScalingUnit.Pix,
                    ScaleType = ScalingMethod.Proportional,
                    ScaleWidthByHeight = previewProxySize
                };
            }

            return new ScaleCalc(argResultingImageDimensions, argDestination);
        }



    }
}
