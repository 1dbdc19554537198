/*
 * Wraps one engine colour correction in readonly fields so it can be compared, hashed, serialized
 * to text and edited by building new instances. All three constructors shown funnel into the main
 * one, which fills the engine struct and runs ConstrainCorrection on it. Inside, the lightness
 * change is held at ten times the engine scale: ToOC_ColorCorrection and Serialize divide it back,
 * while the engine-struct constructor and Deserialize multiply it up. The hue and saturation
 * helpers treat low and high limits as offsets from the source colour and return new corrections
 * instead of changing this one.
 */
using System;
using System.Globalization;
using System.Linq;
using ALLATO.Framework;
using System.Text;

namespace ALLATO.Common.OpenCore
{
    public partial class ColorCorrection
    {
        /// <summary>
        /// Ends every serialized correction, so a list's string is the plain concatenation of its
        /// entries and splitting on this character recovers them.
        /// </summary>
        public const char COLOR_CORRECTION_LIST_SEPARATOR = ';';

        public enum CorrectionType
        {
            Basic,
            Adv,
            Skin,
            /// <summary>
            /// Named by the colour-correction parser; the engine's correction has no pie type for
            /// it, so a correction never reports it.
            /// </summary>
            MaxSmooth
        };

        /// <summary>
        /// Separates the fields inside one serialized correction; Serialize writes 16 fields and
        /// Deserialize needs at least the first 14.
        /// </summary>
        private const char c_colorCorrectionSeparator = ',';
        /// <summary>
        /// Minimum distance of every hue and saturation edge from the source colour, and also the
        /// inset the hue-window helpers apply to those edges.
        /// </summary>
        private const float GRACE = 8.0f;

        /// <summary>
        /// Engine-shaped settings; m_lightnessChange is kept at ten times the engine scale and is
        /// divided by 10 only when handed out or serialized.
        /// </summary>
        private readonly ImgCore.OC_ColorCorrection m_correction;

        /// <summary>
        /// Cached hash where 0 means not yet computed, so a combination that really comes out as 0
        /// is recomputed on each call.
        /// </summary>
        private int m_hashCode;

        /// <summary>
        /// Kept outside the engine struct: ToOpenCoreColorCorrectionList skips disabled
        /// corrections, and Equals compares this flag while GetHashCode leaves it out.
        /// </summary>
        public readonly bool IsEnabled;

        #region Constructor(s)

        /// <summary>
        /// Lightness is multiplied by 10 to reach the internal scale, and an unlisted pie type
        /// turns into Adv. Example: engine lightness 0.5 is stored as 5.0.
        /// </summary>
        public ColorCorrection(ImgCore.OC_ColorCorrection argOc, bool argIsEnabled)
            : this(MultiColor.FromIC_RGB32F(argOc.m_deviceRGB, null),
            PietypeToCorrectionType(argOc.m_pieType),
            argOc.m_isLocal,
            argIsEnabled,
            argOc.m_highHue, argOc.m_lowHue, argOc.m_highSaturation, argOc.m_lowSaturation,
            argOc.m_smoothness, argOc.m_homogeneity_hue,
            argOc.m_hueRotation, argOc.m_lightnessChange * 10.0f, argOc.m_saturationChange,
            argOc.m_isInverted)
        {
        }

        /// <summary>
        /// Starts from all-zero ranges, which ConstrainCorrection widens: hue becomes -8..8, and
        /// saturation becomes ±10000000 for Basic but -8..8 for Adv and Skin.
        /// </summary>
        public ColorCorrection(CorrectionType argPietype) :
            this(MultiColor.FromRGB(0, 128, 0, null),
            argPietype,
            false,
            true,
            0.0f, 0.0f, 0.0f, 0.0f,
            0.0f, 0.0f,
            0.0f, 0.0f, 0.0f,
            false)
        {
        }

        public ColorCorrection(MultiColor argC,
            CorrectionType argType,
            bool argIsLocal = true,
            bool argIsEnabled = true,
            float argHighHue = 20.0f, float argLowHue = -20.0f, float argHighSaturation = 20.0f, float argLowSaturation = -20.0f,
            float argSmoothness = 20.0f, float argHomogenity = 0.0f,
            float argHueRotation = 0.0f, float argLightnessChange = 0.0f, float argSaturationChange = 0.0f,
            bool argIsInverted = false)
        {
            IsEnabled = argIsEnabled;

            // The one homogeneity argument fills the hue, saturation and lightness fields alike,
            // which is why Equals and GetHashCode read only the hue one.
            m_correction = new ImgCore.OC_ColorCorrection()
            {
                m_deviceRGB = argC.ToIC_RGB32F(),
                m_isLocal = argIsLocal,
                m_highHue = argHighHue,
                m_highSaturation = argHighSaturation,
                m_lowHue = argLowHue,
                m_lowSaturation = argLowSaturation,
                m_smoothness = argSmoothness,
                m_isInverted = argIsInverted,
                m_homogeneity_hue = argHomogenity,
                m_homogeneity_saturation = argHomogenity,
                m_homogeneity_lightness = argHomogenity,
                m_hueRotation = argHueRotation,
                m_lightnessChange = argLightnessChange,
                m_saturationChange = argSaturationChange,
                m_pieType = CorrectionTypeToPietype(argType),
            };

            // Runs after m_pieType is set because the Basic saturation widening depends on it.
            ConstrainCorrection(ref m_correction);
        }

        #endregion Constructor(s)

        #region Properties

        /// <summary>
        /// Reads back through PietypeToCorrectionType, so MaxSmooth is never returned.
        /// </summary>
        public CorrectionType Type
        {
            get { return PietypeToCorrectionType(m_correction.m_pieType); }
        }

        #endregion Properties

        #region Utility

        private static ImgCore.Pietype CorrectionTypeToPietype(CorrectionType argType)
        {
            switch (argType)
            {
                case CorrectionType.Basic:
                    return ImgCore.Pietype.pie_smooth;
                case CorrectionType.Adv:
                    return ImgCore.Pietype.pie_tweak;
                case CorrectionType.Skin:
                    return ImgCore.Pietype.pie_skin;
                default:
                    // MaxSmooth lands here, so a correction built as MaxSmooth reports Adv
                    // afterwards.
                    return ImgCore.Pietype.pie_tweak;
            }
        }

        private static CorrectionType PietypeToCorrectionType(ImgCore.Pietype argType)
        {
            switch (argType)
            {
                case ImgCore.Pietype.pie_smooth:
                    return CorrectionType.Basic;
                case ImgCore.Pietype.pie_tweak:
                    return CorrectionType.Adv;
                case ImgCore.Pietype.pie_skin:
                    return CorrectionType.Skin;
                default:
                    // Any pie type other than the three known ones reads as Adv.
                    return CorrectionType.Adv;
            }
        }

        #endregion Utility

        #region Object Overrides

        public override int GetHashCode()
        {
            if (m_hashCode == 0)
            {
                // Same 15 fields, in the same order, that Equals compares apart from IsEnabled;
                // unequal corrections may still share a hash, which Equals settles.
                var hashes =
                    new[] { 
                        m_correction.m_isLocal.GetHashCode(),
                        m_correction.m_hueRotation.GetHashCode(),
                        m_correction.m_saturationChange.GetHashCode(),
                        m_correction.m_lightnessChange.GetHashCode(),
                        m_correction.m_deviceRGB.r.GetHashCode(),
                        m_correction.m_deviceRGB.g.GetHashCode(),
                        m_correction.m_deviceRGB.b.GetHashCode(),
                        m_correction.m_lowHue.GetHashCode(),
                        m_correction.m_lowSaturation.GetHashCode(),
                        m_correction.m_highHue.GetHashCode(),
                        m_correction.m_highSaturation.GetHashCode(),
                        m_correction.m_smoothness.GetHashCode(),
                        m_correction.m_homogeneity_hue.GetHashCode(),
                        m_correction.m_pieType.GetHashCode(),
                        m_correction.m_isInverted.GetHashCode(),
                    };

                m_hashCode = ColorCorrectionList.CombineHashes(hashes);
            }

            return m_hashCode;
        }

        public override bool Equals(object argObj)
        {
            // A null argument or one of another type returns false.
            var other = argObj as ColorCorrection;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // Float fields use ==, so a NaN in any of them makes a correction unequal even to an
            // exact copy that is a different instance.
            var result =
                m_correction.m_isLocal == other.m_correction.m_isLocal &&
                m_correction.m_hueRotation == other.m_correction.m_hueRotation &&
                m_correction.m_saturationChange == other.m_correction.m_saturationChange &&
                m_correction.m_lightnessChange == other.m_correction.m_lightnessChange &&
                m_correction.m_deviceRGB.r == other.m_correction.m_deviceRGB.r &&
                m_correction.m_deviceRGB.g == other.m_correction.m_deviceRGB.g &&
                m_correction.m_deviceRGB.b == other.m_correction.m_deviceRGB.b &&
                m_correction.m_lowHue == other.m_correction.m_lowHue &&
                m_correction.m_lowSaturation == other.m_correction.m_lowSaturation &&
                m_correction.m_highHue == other.m_correction.m_highHue &&
                m_correction.m_highSaturation == other.m_correction.m_highSaturation &&
                m_correction.m_smoothness == other.m_correction.m_smoothness &&
                m_correction.m_homogeneity_hue == other.m_correction.m_homogeneity_hue &&
                m_correction.m_pieType == other.m_correction.m_pieType &&
                m_correction.m_isInverted == other.m_correction.m_isInverted &&
                IsEnabled == other.IsEnabled
                ;

            return result;
        }

        #endregion Object Overrides

        #region Internal Methods

        /// <summary>
        /// Pushes each edge at least GRACE from the centre, then caps the total hue span at 359 by
        /// shortening the wider side. Example: low -200, high 250 spans 450; high is wider, so
        /// ConstrainValueSum(200, 250, 0, 359) gives 250 - 91 = 159 and the span becomes 359.
        /// </summary>
        private static void ConstrainCorrection(ref ImgCore.OC_ColorCorrection argCorrection)
        {
            // For Basic corrections, Saturation doesn't matter, so the full range is used.
            if (argCorrection.m_pieType == ImgCore.Pietype.pie_smooth)
            {
                argCorrection.m_lowSaturation = -10000000.0f;    // -inf
                argCorrection.m_highSaturation = 10000000.0f;    // inf
            }

            // Basic ranges are already far outside these bounds, so only Adv and Skin can be
            // changed by the saturation checks.
            if (argCorrection.m_lowSaturation > -GRACE)
            {
                argCorrection.m_lowSaturation = -GRACE;
            }
            if (argCorrection.m_highSaturation < GRACE)
            {
                argCorrection.m_highSaturation = GRACE;
            }

            if (argCorrection.m_lowHue > -GRACE)
            {
                argCorrection.m_lowHue = -GRACE;
            }
            if (argCorrection.m_highHue < GRACE)
            {
                argCorrection.m_highHue = GRACE;
            }

            // Both edges are truncated to int here, so fractions are dropped on the side that gets
            // shortened.
            if (((-argCorrection.m_lowHue) + argCorrection.m_highHue) > 359.0)
            {
                if (argCorrection.m_highHue > (-argCorrection.m_lowHue))
                {
                    argCorrection.m_highHue = ConstrainValueSum((int)(-argCorrection.m_lowHue), (int)argCorrection.m_highHue, 0, 359);
                }
                else
                {
                    // Mirror of the branch above with the sides swapped. Example: low -250, high
                    // 200 gives low -159.
                    argCorrection.m_lowHue = -(float)ConstrainValueSum((int)(argCorrection.m_highHue), (int)(-argCorrection.m_lowHue), 0, 359);
                }
            }
        }

        /// <summary>
        /// Returns argB reduced so that argA + argB stays within the bounds. Above argUpper, argB
        /// drops by the excess; below argLower, argB drops by the whole sum, which leaves the new
        /// sum at zero. Example: A=200, B=250, upper 359 gives 159.
        /// </summary>
        private static int ConstrainValueSum(int argA, int argB, int argLower, int argUpper)
        {
            var sum = argA + argB;
            if (sum > argUpper)
            {
                argB -= (sum - argUpper);
            }
            if (sum < argLower)
            {
                argB -= sum;
            }
            return argB;
        }

        #endregion Internal Methods

        #region Exposed Methods

        public ImgCore.OC_ColorCorrection ToOC_ColorCorrection()
        {
            var cc = m_correction;
            // Returns lightness at engine scale, matching what the engine-struct constructor
            // multiplied by 10.
            cc.m_lightnessChange = cc.m_lightnessChange / 10.0f;
            return cc;
        }

        /// <summary>
        /// Fills argDestination from the start with the enabled, non-null corrections of all the
        /// lists in order, and returns how many it wrote. A null destination gets a new 32-slot
        /// array. Example: lists holding 30 and 5 enabled corrections fill 32 slots, log once and
        /// return 32.
        /// </summary>
        public static int ToOpenCoreColorCorrectionList(ref ImgCore.OC_ColorCorrection[] argDestination, params ColorCorrectionList[] argCorrections)
        {
            if (argDestination == null)
            {
                argDestination = new ImgCore.OC_ColorCorrection[32];
            }

            if (argCorrections == null)
            {
                argCorrections = new ColorCorrectionList[0];
            }

            var numSlices = 0;
            var exceededSliceCount = false;
            for(var i = 0; i < argCorrections.Length; ++i)
            {
                if (exceededSliceCount)
                {
                    break;
                }

                var ccList = argCorrections[i];
                if (ccList == null)
                {
                    continue;
                }

                foreach (var cc in ccList)
                {
                    if (cc == null)
                    {
                        continue;
                    }

                    if (!cc.IsEnabled)
                    {
                        continue;
                    }

                    // The 33rd enabled correction stops both loops, so every correction after it,
                    // in any list, is dropped.
                    if (numSlices >= 32)
                    {
                        Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.Common, "ERROR : Exceeded max number of color adjustments, dropping values...");
                        exceededSliceCount = true;
                        break;
                    }

                    argDestination[numSlices++] = cc.ToOC_ColorCorrection();
                }
            }
            return numSlices;
        }

        /// <summary>
        /// Writes 16 comma-separated fields followed by ';': local, enabled, type code, hue
        /// rotation, saturation change, lightness at engine scale, r, g, b, low hue, high hue, low
        /// saturation, high saturation, smoothness, homogeneity, inverted. Booleans are written as
        /// 1 or 0.
        /// </summary>
        public string Serialize()
        {
            var serialization = new StringBuilder();

            // Add corection attributes
            serialization.Append(StrBool(m_correction.m_isLocal)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrBool(IsEnabled)); serialization.Append(c_colorCorrectionSeparator);
            var pieType = 0;
            // Codes are Adv 0, Basic 1 and Skin 2, the same table Deserialize reads. Type never
            // returns MaxSmooth, so the initial 0 is never left in place by a missing case.
            switch (Type)
            {
                case CorrectionType.Basic: pieType = 1; break;
                case CorrectionType.Adv: pieType = 0; break;
                case CorrectionType.Skin: pieType = 2; break;
            }

            serialization.Append(pieType.ToString(CultureInfo.InvariantCulture)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrDouble6(m_correction.m_hueRotation)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrDouble6(m_correction.m_saturationChange)); serialization.Append(c_colorCorrectionSeparator);
            // Lightness is divided by 10 here, and Deserialize multiplies it by 10 again.
            serialization.Append(StrDouble6(m_correction.m_lightnessChange / 10.0f)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrDouble6(m_correction.m_deviceRGB.r)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrDouble6(m_correction.m_deviceRGB.g)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrDouble6(m_correction.m_deviceRGB.b)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrDouble6(m_correction.m_lowHue)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrDouble6(m_correction.m_highHue)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrDouble6(m_correction.m_lowSaturation)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrDouble6(m_correction.m_highSaturation)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrDouble6(m_correction.m_smoothness)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrDouble6(m_correction.m_homogeneity_hue)); serialization.Append(c_colorCorrectionSeparator);
            serialization.Append(StrBool(m_correction.m_isInverted));
            serialization.Append(COLOR_CORRECTION_LIST_SEPARATOR);

            return serialization.ToString();
        }

        /// <summary>
        /// Reads the field layout Serialize writes and passes the values through the main
        /// constructor, so ConstrainCorrection runs again; a Basic entry gets its saturation
        /// widened again whatever was stored. Fewer than 14 fields throws Exception, an unknown
        /// type code throws ArgumentOutOfRangeException, and any field that cannot be parsed makes
        /// the Parse call throw.
        /// </summary>
        public static ColorCorrection Deserialize(
            string argCorrectionString,
            MultiColor.IHsvColorConverter argColorConverter = null)
        {
            // Only trailing ';' characters are removed, so one entry taken from a joined list
            // string or an entry without a terminator both split the same way.
            argCorrectionString = argCorrectionString.TrimEnd(new[] { COLOR_CORRECTION_LIST_SEPARATOR });
            var arr = argCorrectionString.Split(new[] { c_colorCorrectionSeparator });

            if (arr.Length < 14)
            {
                throw new Exception("Not enough entries in settings");
            }
            var type = int.Parse(arr[2], CultureInfo.InvariantCulture);

            // Convert current insought type to its corresponding enumeration.
            var corrType = CorrectionType.Adv;  // default case.
            switch (type)
            {
                case 0:
                    corrType = CorrectionType.Adv;
                    break;

                case 1:
                    corrType = CorrectionType.Basic;
                    break;

                case 2:
                    corrType = CorrectionType.Skin;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Unknown correction type");
            }

            var pieHomogeneity = 0.0f;
            // Fields 14 (homogeneity) and 15 (inverted) are optional and fall back to 0 and false.
            if (arr.Length > 14)
            {
                pieHomogeneity = float.Parse(arr[14], CultureInfo.InvariantCulture);
            }

            var isInv = false;
            if (arr.Length > 15)
            {
                isInv = int.Parse(arr[15], CultureInfo.InvariantCulture) != 0;
            }

            // Field order differs from parameter order: 9/10 are low/high hue and 11/12 are
            // low/high saturation, so the named arguments map them.
            return new ColorCorrection(MultiColor.FromRGB(
                float.Parse(arr[6], CultureInfo.InvariantCulture),
                float.Parse(arr[7], CultureInfo.InvariantCulture),
                float.Parse(arr[8], CultureInfo.InvariantCulture),
                argColorConverter),
                corrType,
                int.Parse(arr[0], CultureInfo.InvariantCulture) != 0,
                int.Parse(arr[1], CultureInfo.InvariantCulture) != 0,
                argHighHue: float.Parse(arr[10], CultureInfo.InvariantCulture),
                argLowHue: float.Parse(arr[9], CultureInfo.InvariantCulture),
                argHighSaturation: float.Parse(arr[12], CultureInfo.InvariantCulture),
                argLowSaturation: float.Parse(arr[11], CultureInfo.InvariantCulture),
                argSmoothness: float.Parse(arr[13], CultureInfo.InvariantCulture),
                argHomogenity: pieHomogeneity,
                argHueRotation: float.Parse(arr[3], CultureInfo.InvariantCulture),
                argLightnessChange: 10f * float.Parse(arr[5], CultureInfo.InvariantCulture),
                argSaturationChange: float.Parse(arr[4], CultureInfo.InvariantCulture),
                argIsInverted: isInv);
        }

        #endregion

        #region Static C++ interface translation helpers

        private static string StrBool(bool argVal)
        {
            return argVal ? "1" : "0";
        }

        private static string StrDouble6(double argVal)
        {
            // Six fixed decimals in the invariant culture, so the decimal point is always '.'.
            // Example: 20 becomes "20.000000", and -8 becomes "-8.000000".
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0, 0:f6}",
                argVal);
        }

        #endregion Static C++ interface translation helpers

        #region Convenience Properties

        public bool IsInverted
        {
            get { return m_correction.m_isInverted; }
        }

        public bool IsLocal
        {
            get { return m_correction.m_isLocal; }
        }

        public float HueHigh
        {
            get { return m_correction.m_highHue; }
        }

        public float HueLow
        {
            get { return m_correction.m_lowHue; }
        }

        public float HueChange
        {
            get { return m_correction.m_hueRotation; }
        }

        public float SatHigh
        {
            get { return m_correction.m_highSaturation; }
        }

        public float SatLow
        {
            get { return m_correction.m_lowSaturation; }
        }

        public float SatChange
        {
            get { return m_correction.m_saturationChange; }
        }

        public float ValueChange
        {
            get { return m_correction.m_lightnessChange; }
        }

        public float Smoothness
        {
            get { return m_correction.m_smoothness; }
        }

        public float Homogeneity
        {
            get { return m_correction.m_homogeneity_hue; }
        }

        public MultiColor SrcColor
        {
            // Converts with a null converter, so no custom HSV converter is applied here.
            get { return MultiColor.FromIC_RGB32F(m_correction.m_deviceRGB, null); }
        }

        #endregion Convenience Properties

        #region Color Modified Helpers

        /// <summary>
        /// True when argH, or argH shifted by -360 or +360, lies strictly inside the hue window
        /// narrowed by GRACE at each end. Example: source H 350, limits -20..20 give the window
        /// 338..362; argH 1 shifted to 361 falls inside.
        /// </summary>
        private bool HueInCorrection(float argH)
        {
            var low = SrcColor.H + m_correction.m_lowHue + GRACE;
            var high = SrcColor.H + m_correction.m_highHue - GRACE;

            // Check low and high at -360 and +360 offsets too.
            for (float i = -360; i < 700; i += 360)
            {
                var h = argH + i;
                if (h < high && h > low)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whichever narrowed window edge is nearer to argH over the three shifts; on a tie
        /// it returns the high edge. The edge is not wrapped into 0..360. Example: source H 100,
        /// limits -20..20 give edges 88 and 112; argH 200 is 112 from the low edge and 88 from the
        /// high edge, so it returns 112.
        /// </summary>
        private float ShortestDistanceHue(float argH)
        {
            var low = SrcColor.H + m_correction.m_lowHue + GRACE;
            var high = SrcColor.H + m_correction.m_highHue - GRACE;

            var distLow = float.MaxValue;
            var distHigh = float.MaxValue;

            // Check nominal x360
            for (float i = -360; i < 700; i += 360)
            {
                var h = argH + i;
                distLow = Math.Min(distLow, Math.Abs(low - h));
                distHigh = Math.Min(distHigh, Math.Abs(high - h));
            }
            return distHigh > distLow ? low : high;
        }

        /// <summary>
        /// Picks the shift of argH nearest to the source hue and returns source H minus that
        /// shifted value, so a positive result means argH lies below the centre. Example: source H
        /// 10, argH 350 gives 20 (the shifted value is -10), not -340.
        /// </summary>
        public float SignedHueDistToCenter(float argH)
        {
            var resultDist = float.MaxValue;

            // This just checks x360 and *-360offset
            for (float i = -360; i < 700; i += 360)
            {
                var h = argH + i;
                if (Math.Abs(resultDist) > Math.Abs(SrcColor.H - h))
                {
                    resultDist = SrcColor.H - h;
                }
            }
            return resultDist;
        }

        /// <summary>
        /// Turns an absolute hue into a low offset from the centre. Negative offsets are clamped to
        /// at most -GRACE. A non-negative offset becomes -GRACE when argLimitHigh is set and it is
        /// smaller than HueHigh; otherwise it is wrapped by -360. Example: source H 100, argNewLow
        /// 150 gives 50; with HueHigh 20 that is not smaller, so the result is -310.
        /// </summary>
        public ColorCorrection ChangeHueLow(float argNewLow, bool argLimitHigh)
        {
            var newLow = -(SignedHueDistToCenter(argNewLow));
            if (newLow < 0)
            {
                if (newLow > -GRACE)
                {
                    newLow = -GRACE;
                }
            }
            else if (argLimitHigh && newLow < (HueHigh))
            {
                newLow = -GRACE;
            }
            else
            {
                newLow = newLow - 360;
            }

            return new ColorCorrection(this, argHueLow: newLow);
        }

        /// <summary>
        /// Mirror of ChangeHueLow with no opt-out flag. Positive offsets are kept at least GRACE,
        /// an offset above HueLow becomes GRACE, and anything else is wrapped by +360. Example:
        /// source H 100, argNewHigh 40 gives -60; with HueLow -20 it becomes 300, and with HueLow
        /// -80 it becomes 8.
        /// </summary>
        public ColorCorrection ChangeHueHigh(float argNewHigh)
        {
            var newHigh = -(SignedHueDistToCenter(argNewHigh));
            if (newHigh > 0)
            {
                if (newHigh < GRACE)
                {
                    newHigh = GRACE;
                }
            }
            else if (newHigh > HueLow)
            {
                newHigh = GRACE;
            }
            else
            {
                newHigh = 360 + newHigh;
            }

            return new ColorCorrection(this, argHueHigh: newHigh);
        }

        /// <summary>
        /// Forces the new low saturation offset to be at most -GRACE before building the new
        /// correction.
        /// </summary>
        public static ColorCorrection ChangeSatLow(ColorCorrection argCc, float argNewLow)
        {
            if (argNewLow > -GRACE)
            {
                argNewLow = -GRACE;
            }

            return new ColorCorrection(argCc, argSatLow: argNewLow);
        }

        /// <summary>
        /// Forces the new high saturation offset to be at least GRACE before building the new
        /// correction.
        /// </summary>
        public static ColorCorrection ChangeSatHigh(ColorCorrection argCc, float argNewHigh)
        {
            if (argNewHigh < GRACE)
            {
                argNewHigh = GRACE;
            }

            return new ColorCorrection(argCc, argSatHigh: argNewHigh);
        }

        /// <summary>
        /// In relative mode, the absolute hue and saturation edges stay fixed while the source
        /// colour moves. The new hue is snapped to the nearer window edge if it falls outside, and
        /// the new saturation is kept at least GRACE inside the absolute saturation edges. The
        /// non-relative path passes the new colour on without snapping or clamping.
        /// </summary>
        public ColorCorrection ChangeSrcColor(bool argRelative, MultiColor argNewSrcColor)
        {
            if (argRelative)
            {
                var origSrcH = SrcColor.H;
                var origSrcS = SrcColor.S;

                var newSrcH = argNewSrcColor.H;
                var newSrcS = argNewSrcColor.S;
                
                // V is always absolute
                var newSrcV = argNewSrcColor.V;

                // See if we were already in the hue correction
                if (!HueInCorrection(newSrcH))
                {
                    // Get as close as possible to getting it in
                    newSrcH = ShortestDistanceHue(newSrcH);
                }

                // Force newSrc H within 0, 360
                while (newSrcH < 0)
                {
                    newSrcH += 360;
                }
                while (newSrcH >= 360)
                {
                    newSrcH -= 360;
                }

                // movement in H
                var newLowH = origSrcH + m_correction.m_lowHue;
                var newHighH = origSrcH + m_correction.m_highHue;

                // Calc distance between current correction and new color
                var movement2 = origSrcS + m_correction.m_highSaturation;  // move 2
                var movement1 = origSrcS + m_correction.m_lowSaturation;   // move 1 

                // two ends of the correction must be min grace distance apart
                newSrcS = Math.Min(movement2 - GRACE, newSrcS);
                newSrcS = Math.Max(movement1 + GRACE, newSrcS);

                // Saturation offsets are recomputed against the new centre so the absolute edges
                // stay put. Example: original S 50 with offsets -20..20 gives edges 30 and 70; new
                // S 65 is clamped to 62, so the offsets become -32 and 8.
                var result = new ColorCorrection(
                    this,
                    MultiColor.FromHSV(newSrcH, newSrcS, newSrcV),
                    argSatHigh: movement2 - newSrcS,
                    argSatLow: movement1 - newSrcS);

                // Piece back H values (which are independent from SrcH)
                result = result.ChangeHueLow(newLowH, false);
                // The hue edges are rebuilt from their old absolute positions against the new
                // centre; ChangeHueLow runs without the high limit, so a positive low offset wraps
                // by -360 instead of collapsing to -GRACE.
                result = result.ChangeHueHigh(newHighH);
                return result;
            }

            return new ColorCorrection(this, argNewSrcColor);
        }

        #endregion Color Modified Helpers
    }
}
