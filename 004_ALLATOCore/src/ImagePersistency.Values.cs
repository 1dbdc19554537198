/*
 * Converts the values of images and variants to and from the text that settings files and database
 * columns hold, and reads and writes whole settings files. Each Str… method builds a text and its
 * Set… or Parse… partner reads it back into an IPropertySet under a key. Text that cannot be read
 * mostly falls back to 0, to a default, or to leaving the set as it was, rather than throwing. The
 * groups of lens values go through PackValues and UnpackValues, which find each value's type by
 * reflection on ICoreVariant. The settings file methods try a list of settings folders in order
 * and turn McSettingsPersistency text into ImageSettings, recording read failures in an optional
 * error list.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ALLATO.Common;
using ALLATO.Common.ImageCore;
using ALLATO.Common.OpenCore;
using ALLATO.Core.Correspondence;
using ALLATO.Core.Interfaces;
using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;
using ImgCore;
using CropRectangle = ALLATO.Common.ImageCore.CropRectangle;
using File = System.IO.File;
using Spot = ALLATO.Core.SpotRemovalList.Spot;

namespace ALLATO.Core
{
    /// <summary>
    /// The text forms of the values of images and variants, as the database columns and the
    /// settings files hold them, and the loading and writing of settings files. Numbers are written
    /// in the invariant culture; the parts of a value are separated by ';', the items of a list by
    /// '|'. A group of lens values is written as "Name:value" items, each value in the form of its
    /// property's type.
    /// </summary>
    public static partial class ImagePersistency
    {
        /// <summary>
        /// How a settings file is loaded.
        /// </summary>
        [Flags]
        public enum LoadImageSettingsFlags
        {
            /// <summary>
            /// LoadImageSettings tests the PackageFile and LoadLegacySettings bits; the ICoreImage
            /// overload builds the flags from its three booleans.
            /// </summary>
            None = 0,
            ReadOnlyOperation = 1,
            LoadLegacySettings = 2,
            PackageFile = 4,
        }

        /// <summary>
        /// A value of a settings text that could not be read: its key and the text.
        /// </summary>
        public sealed class SettingsParserError
        {
            /// <summary>
            /// Key is a variant property name for a value that failed, or the file path for a
            /// settings file that failed; ToString gives, for example, "BasicColorCorrection:
            /// &lt;item text&gt;".
            /// </summary>
            public SettingsParserError(string argKey, string argText)
            {
                Key = argKey;
                Text = argText;
            }

            public string Key { get; }

            public string Text { get; }

            public override string ToString() => $"{Key}: {Text}";
        }

        /// <summary>
        /// Separates the numbers inside one value, for example the x and y of a point.
        /// </summary>
        private const char c_partSeparator = ';';
        /// <summary>
        /// Separates the items of a list, for example the points of a curve; PackValues swaps it
        /// out of values so that it also works as the separator between "Name:value" items.
        /// </summary>
        private const char c_itemSeparator = '|';

        #region Numbers and identifiers

        /// <summary>
        /// At most three decimals, trailing zeros dropped: 1.23456 gives "1.235" and 2.0 gives "2".
        /// The invariant culture keeps the decimal point a '.', whatever the machine's culture is.
        /// </summary>
        public static string StrFloat3(float argValue) => argValue.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// Same as StrFloat3 with up to six decimals, so 0.1234567 gives "0.123457".
        /// </summary>
        public static string StrFloat6(float argValue) => argValue.ToString("0.######", CultureInfo.InvariantCulture);

        public static string StrFloatPair_3(float argFirst, float argSecond) => StrFloat3(argFirst) + c_partSeparator + StrFloat3(argSecond);

        /// <summary>
        /// 0 for text that is no number.
        /// </summary>
        public static float SafeParseFloat(string argText) =>
            float.TryParse(argText, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0f;

        /// <summary>
        /// Like SafeParseFloat, with 0 for text that is not a number.
        /// </summary>
        public static double SafeParseDouble(string argText) =>
            double.TryParse(argText, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0d;

        /// <summary>
        /// Only plain integers are read: "3.5" is not an integer here and gives 0.
        /// </summary>
        public static int SafeParseInt(string argText) =>
            int.TryParse(argText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;

        /// <summary>
        /// Guid.Empty for text that is no GUID.
        /// </summary>
        public static Guid ParseStringAsGuid(string argText) => Guid.TryParse(argText, out Guid value) ? value : Guid.Empty;

        /// <summary>
        /// Empty parts are dropped before parsing, so "1;;2" gives [1, 2] and the later numbers
        /// move forward. A non-numeric part stays in place as 0, so "1;x;2" gives [1, 0, 2]. Null
        /// text gives an empty array.
        /// </summary>
        private static float[] ParseFloats(string argText) =>
            (argText ?? string.Empty).Split(c_partSeparator).Where(p => p.Length > 0).Select(SafeParseFloat).ToArray();

        #endregion

        #region Points, curves, crops, colours

        /// <summary>
        /// Uses six decimals, so curves and points keep more precision than StrFloatPair_3.
        /// </summary>
        public static string StrPointF(PointF argPoint) => StrFloat6(argPoint.X) + c_partSeparator + StrFloat6(argPoint.Y);

        /// <summary>
        /// Extra numbers after the first two are ignored. Text with fewer than two numbers leaves
        /// the key as it was.
        /// </summary>
        public static void SetPointF(IPropertySet argSet, string argKey, string argText)
        {
            float[] parts = ParseFloats(argText);
            if (parts.Length >= 2)
            {
                argSet.SetValue(argKey, new PointF(parts[0], parts[1]));
            }
        }

        /// <summary>
        /// Same rules as SetPointF, but it stores an ImmutablePoint.
        /// </summary>
        public static void SetImmutablePoint(IPropertySet argSet, string argKey, string argText)
        {
            float[] parts = ParseFloats(argText);
            if (parts.Length >= 2)
            {
                argSet.SetValue(argKey, new ImmutablePoint(parts[0], parts[1]));
            }
        }

        /// <summary>
        /// The optic centre is written "x|y".
        /// </summary>
        public static void SetOpticalCenter(IPropertySet argSet, string argKey, string argText)
        {
            // Turning '|' into ';' lets SetImmutablePoint read it: "0.5|0.4" becomes "0.5;0.4",
            // which gives the point (0.5, 0.4).
            SetImmutablePoint(argSet, argKey, argText?.Replace(c_itemSeparator, c_partSeparator));
        }

        /// <summary>
        /// Points are joined by '|' and each point is "x;y", so {(0,0),(1,1)} gives "0;0|1;1". A
        /// null curve gives an empty text.
        /// </summary>
        public static string StrGradationCurve(PointF[] argCurve) =>
            argCurve == null ? string.Empty : string.Join(c_itemSeparator.ToString(), argCurve.Select(StrPointF));

        /// <summary>
        /// Items with fewer than two numbers are dropped, so "0;0|5|1;1" gives two points. Numbers
        /// past the second in an item are ignored.
        /// </summary>
        private static PointF[] ParseCurve(string argText) =>
            (argText ?? string.Empty).Split(new[] { c_itemSeparator }, StringSplitOptions.RemoveEmptyEntries)
                                     .Select(ParseFloats).Where(p => p.Length >= 2).Select(p => new PointF(p[0], p[1])).ToArray();

        /// <summary>
        /// A curve of at least two points; argSortByX orders the points by their x.
        /// </summary>
        public static void SetGradation(IPropertySet argSet, string argKey, string argText, bool argSortByX)
        {
            // The curve is read before the length check, so a one-point or unreadable curve never
            // replaces the stored one.
            PointF[] curve = ParseCurve(argText);
            if (curve.Length < 2)
            {
                return;
            }

            // OrderBy is a stable sort, so points with equal x keep the order they had in the
            // text.
            argSet.SetValue(argKey, argSortByX ? curve.OrderBy(p => p.X).ToArray() : curve);
        }

        /// <summary>
        /// The order is centre x, centre y, width, height, and TryParseCrop hands the numbers back
        /// in that same order.
        /// </summary>
        public static string StrCrop(CropRectangle argCrop) =>
            string.Join(c_partSeparator.ToString(), StrFloat6(argCrop.Center.X), StrFloat6(argCrop.Center.Y), StrFloat6(argCrop.Size.Width), StrFloat6(argCrop.Size.Height));

        /// <summary>
        /// Needs at least four numbers. Otherwise argCrop is the default value and the result is
        /// false.
        /// </summary>
        public static bool TryParseCrop(string argText, out CropRectangle argCrop)
        {
            float[] parts = ParseFloats(argText);
            argCrop = parts.Length >= 4 ? new CropRectangle(parts[0], parts[1], parts[2], parts[3]) : default;
            return parts.Length >= 4;
        }

        /// <summary>
        /// Unreadable text leaves the key as it was.
        /// </summary>
        public static void SetCrop(IPropertySet argSet, string argKey, string argText)
        {
            if (TryParseCrop(argText, out CropRectangle crop))
            {
                argSet.SetValue(argKey, crop);
            }
        }

        public static string StrColorRGB(ColorRGB argColor) =>
            string.Join(c_partSeparator.ToString(), StrFloat6(argColor.R), StrFloat6(argColor.G), StrFloat6(argColor.B));

        /// <summary>
        /// "r;g;b"; the parts missing from the text keep those of argDefault.
        /// </summary>
        public static void SetColorRgb(IPropertySet argSet, string argKey, string argText, ColorRGB argDefault)
        {
            // Unlike most setters, this one always writes a value: empty text stores argDefault
            // unchanged. With default (1,1,1), the text "0.5;0.2" gives (0.5, 0.2, 1).
            float[] parts = ParseFloats(argText);
            argSet.SetValue(argKey, new ColorRGB(parts.Length > 0 ? parts[0] : argDefault.R,
                                                 parts.Length > 1 ? parts[1] : argDefault.G,
                                                 parts.Length > 2 ? parts[2] : argDefault.B));
        }

        /// <summary>
        /// A level group (shadow, midtone, highlight) as "rgb;r;g;b", the unset ones at argDefault;
        /// empty when none of the four is set.
        /// </summary>
        public static string XrgbToString(IReadOnlyPropertySet argSet, string argRgbKey, string argRKey, string argGKey, string argBKey, float argDefault)
        {
            // The order rgb, r, g, b is what SetXrgb expects when it reads the parts back by
            // position.
            string[] keys = { argRgbKey, argRKey, argGKey, argBKey };
            // The group is written as soon as any one of its four keys is set. If only r is set to
            // 0.3 and the default is 0, the text is "0;0.3;0;0".
            if (!keys.Any(argSet.Contains))
            {
                return string.Empty;
            }

            return string.Join(c_partSeparator.ToString(), keys.Select(k => StrFloat6(argSet.GetValue(k, argDefault))));
        }

        /// <summary>
        /// Reads what XrgbToString wrote; argDefault is the value of the parts the text lacks.
        /// </summary>
        public static void SetXrgb(IPropertySet argSet, string argText, string argRgbKey, string argRKey, string argGKey, string argBKey, float argDefault = 0f)
        {
            // Empty text returns early, so a group XrgbToString left empty does not overwrite the
            // stored values.
            float[] parts = ParseFloats(argText);
            if (parts.Length == 0)
            {
                return;
            }

            string[] keys = { argRgbKey, argRKey, argGKey, argBKey };
            for (int i = 0; i < keys.Length; i++)
            {
                // Missing parts are filled in, not skipped: "0.1;0.2" sets rgb to 0.1, r to 0.2,
                // and g and b to argDefault.
                argSet.SetValue(keys[i], i < parts.Length ? parts[i] : argDefault);
            }
        }

        #endregion

        #region Enums, flags, masks

        public static void SetEnum<TEnum>(IPropertySet argSet, string argKey, string argText) where TEnum : struct
        {
            // The parse ignores case. Enum.TryParse also accepts a numeric text such as "2".
            // Unreadable text leaves the key as it was.
            if (Enum.TryParse(argText, true, out TEnum value))
            {
                argSet.SetValue(argKey, value);
            }
        }

        /// <summary>
        /// The key is fixed to FilmGrainType, so no key is passed in.
        /// </summary>
        public static void SetFilmGrainType(IPropertySet argSet, string argText) => SetEnum<FilmGrainType>(argSet, nameof(ICoreVariant.FilmGrainType), argText);

        public static void SetGeometryCanvasClipping(IPropertySet argSet, string argKey, string argText) => SetEnum<CanvasClip>(argSet, argKey, argText);

        public static void SetChromOrigin(IPropertySet argSet, string argKey, string argText) => SetEnum<ChromaticAberrationOrigin>(argSet, argKey, argText);

        /// <summary>
        /// Only the exact text "1" gives true, so "true" and empty text both store false.
        /// </summary>
        public static void SetCropOutside(IPropertySet argSet, string argKey, string argText) => argSet.SetValue(argKey, argText == "1");

        public static void SetLocalAdjustmentsMask(IPropertySet argSet, string argKey, Guid argMaskId)
        {
            if (argMaskId != Guid.Empty)
            {
                argSet.SetValue(argKey, argMaskId);
            }
        }

        /// <summary>
        /// "amount;pattern".
        /// </summary>
        public static void SetMoire(IPropertySet argSet, string argKey, string argText)
        {
            // Split always returns at least one part, so parts[0] exists even for null text, which
            // gives amount 0. The two values go to the fixed keys MoireAmount and MoirePattern,
            // not to argKey.
            string[] parts = (argText ?? string.Empty).Split(c_partSeparator);
            argSet.SetValue(nameof(ICoreVariant.MoireAmount), SafeParseFloat(parts[0]));
            if (parts.Length > 1)
            {
                // The pattern is set only when the text has a second part; otherwise the stored
                // pattern is kept.
                argSet.SetValue(nameof(ICoreVariant.MoirePattern), SafeParseInt(parts[1]));
            }
        }

        #endregion

        #region Groups of lens values

        /// <summary>
        /// Each group's keys are names of ICoreVariant properties. UnpackValues looks these names
        /// up again to learn each value's type, so a key that is not such a property cannot be read
        /// back.
        /// </summary>
        private static readonly string[] s_lightFallOffKeys = { nameof(ICoreVariant.LensLightFallOffValid), nameof(ICoreVariant.LensLightFallOffAmount), nameof(ICoreVariant.LensLightFallOffCurve) };

        private static readonly string[] s_geometricAberrationKeys =
        {
            nameof(ICoreVariant.LensGeometricAberrationValid), nameof(ICoreVariant.LensGeometricAberrationAmount), nameof(ICoreVariant.LensGeometricAberrationType),
            nameof(ICoreVariant.LensGeometricAberrationScale), nameof(ICoreVariant.LensGeometricAberrationCurve),
        };

        private static readonly string[] s_radialBlurKeys =
        {
            nameof(ICoreVariant.LensRadialBlurValid), nameof(ICoreVariant.LensRadialBlurAmount), nameof(ICoreVariant.LensRadialBlurRadialCurve),
            nameof(ICoreVariant.LensRadialBlurTransverseCurve),
        };

        private static readonly string[] s_chromaFringingKeys =
        {
            nameof(ICoreVariant.LensChromaFringingBlueShiftCurve), nameof(ICoreVariant.LensChromaFringingBlueRaCurve), nameof(ICoreVariant.LensChromaFringingBlueStrengthCurve),
            nameof(ICoreVariant.LensChromaFringingRedShiftCurve), nameof(ICoreVariant.LensChromaFringingRedRaCurve), nameof(ICoreVariant.LensChromaFringingRedStrengthCurve),
        };

        private static readonly string[] s_vignettingKeys =
        {
            nameof(ICoreVariant.LensVignettingEnabled), nameof(ICoreVariant.LensVignettingAmount), nameof(ICoreVariant.LensVignettingCenter), nameof(ICoreVariant.LensVignettingShape),
        };

        /// <summary>
        /// The group is packed as "Name:value" items, for example
        /// "LensLightFallOffValid:1|LensLightFallOffAmount:0.5". When no key of the group is set,
        /// the result is null, not an empty text.
        /// </summary>
        public static string LensLightFallOffStr(IReadOnlyPropertySet argSet) => PackValues(argSet, s_lightFallOffKeys);

        public static string LensGeometricAberrationStr(IReadOnlyPropertySet argSet) => PackValues(argSet, s_geometricAberrationKeys);

        public static string LensRadialBlurPersistencyStr(IReadOnlyPropertySet argSet) => PackValues(argSet, s_radialBlurKeys);

        public static string LensChromaFringingStr(IReadOnlyPropertySet argSet) => PackValues(argSet, s_chromaFringingKeys);

        public static string LensVignettingStr(IReadOnlyPropertySet argSet) => PackValues(argSet, s_vignettingKeys);

        /// <summary>
        /// Each item carries its own property name, so UnpackValues sets the keys named in the
        /// text, not argKey.
        /// </summary>
        public static void SetLensLightFallOff(IPropertySet argSet, string argKey, string argText, ref VariantSettings.LensLayerSettingsAffectingCurves argFlags) =>
            UnpackValues(argSet, argText);

        public static void SetLensGeometricAberration(IPropertySet argSet, string argKey, string argText, ref VariantSettings.LensLayerSettingsAffectingCurves argFlags) =>
            UnpackValues(argSet, argText);

        public static void SetLensRadialBlur(IPropertySet argSet, string argKey, string argText, ref VariantSettings.LensLayerSettingsAffectingCurves argFlags) =>
            UnpackValues(argSet, argText);

        /// <summary>
        /// Like the other lens setters, this one takes its keys from the item names in the text.
        /// </summary>
        public static void SetLensChromaFringing(IPropertySet argSet, string argKey, string argText) => UnpackValues(argSet, argText);

        public static void SetVignetting(IPropertySet argSet, string argKey, string argText) => UnpackValues(argSet, argText);

        /// <summary>
        /// The set values among argKeys as "Name:value" items; null when none is set.
        /// </summary>
        private static string PackValues(IReadOnlyPropertySet argSet, string[] argKeys)
        {
            var items = new List<string>();
            // Keys are visited in array order, so the text always lists the items in the order of
            // the key array.
            foreach (string key in argKeys.Where(argSet.Contains))
            {
                string text = ValueToText(argSet.GetValueUntyped(key));
                if (text != null)
                {
                    // The '|' between the points of a curve becomes ',' so that '|' only separates
                    // items. The curve "0;0|1;1" is written as "LensLightFallOffCurve:0;0,1;1".
                    items.Add(key + ":" + text.Replace(c_itemSeparator, ','));
                }
            }

            return items.Count == 0 ? null : string.Join(c_itemSeparator.ToString(), items);
        }

        /// <summary>
        /// Sets each "Name:value" item of argText as its variant property's type reads it.
        /// </summary>
        private static void UnpackValues(IPropertySet argSet, string argText)
        {
            // Empty items are dropped, and null text sets nothing.
            foreach (string item in (argText ?? string.Empty).Split(new[] { c_itemSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The key is the text before the first ':'. An item with no ':' or with nothing
                // before it is skipped.
                int colon = item.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }

                string key = item.Substring(0, colon);
                // GetProperty with this name finds the type; a name that is not a public instance
                // property of ICoreVariant gives null, and that item is skipped.
                Type type = typeof(ICoreVariant).GetProperty(key, BindingFlags.Public | BindingFlags.Instance)?.PropertyType;
                // The ',' is turned back into '|' before parsing, which undoes the swap PackValues
                // made.
                object value = type == null ? null : TextToValue(item.Substring(colon + 1).Replace(',', c_itemSeparator), type);
                if (value != null)
                {
                    // Values that TextToValue could not produce are skipped, so the key keeps its
                    // earlier value.
                    argSet.SetValue(key, value);
                }
            }
        }

        private static string ValueToText(object argValue)
        {
            // The order of the cases matters. float and enums are also IFormattable, so their
            // cases must come first: floats get the six-decimal form, and enums get their names,
            // which TextToValue reads back.
            switch (argValue)
            {
                case null:
                    return null;
                case bool flag:
                    // Written as "1"/"0" because TextToValue only reads "1" as true.
                    return flag ? "1" : "0";
                case float number:
                    return StrFloat6(number);
                case PointF[] curve:
                    return StrGradationCurve(curve);
                case Enum enumValue:
                    return enumValue.ToString();
                case IFormattable formattable:
                    // Covers other numbers, such as int, in the invariant culture so they read
                    // back on any machine.
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return argValue.ToString();
            }
        }

        private static object TextToValue(string argText, Type argType)
        {
            if (argType == typeof(bool))
            {
                // Any text other than "1" reads as false.
                return argText == "1";
            }

            if (argType == typeof(float))
            {
                return SafeParseFloat(argText);
            }

            if (argType == typeof(int))
            {
                return SafeParseInt(argText);
            }

            if (argType == typeof(PointF[]))
            {
                // A curve read here can have fewer than two points, because the two-point rule of
                // SetGradation is not checked on this path.
                return ParseCurve(argText);
            }

            if (argType.IsEnum)
            {
                // The parse ignores case, and an unknown name gives null, so the item is skipped
                // instead of failing the whole group.
                try
                {
                    return Enum.Parse(argType, argText, true);
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }

            // Any type not handled above gives null, so values of such properties are not
            // restored.
            return argType == typeof(string) ? argText : null;
        }

        #endregion

        #region Lists: colour corrections, chromatic aberration, spots, corresponding points

        /// <summary>
        /// Each correction's Serialize result is appended with no separator added here;
        /// SetSelectiveColor splits the text on ColorCorrection.COLOR_CORRECTION_LIST_SEPARATOR.
        /// </summary>
        public static string StrColorCorrections(IEnumerable<ColorCorrection> argCorrections) =>
            string.Concat(argCorrections.Select(c => c.Serialize()));

        /// <summary>
        /// The colour corrections of the text (the basic, advanced and skin corrections written one
        /// after the other) back into their three lists by their kind; a correction that cannot be
        /// read is told in argErrors and left out.
        /// </summary>
        public static void SetSelectiveColor(IPropertySet argSet, string argText, List<SettingsParserError> argErrors)
        {
            // All three kinds are read into one list first and then split up by their Type.
            var corrections = new List<ColorCorrection>();
            foreach (string item in (argText ?? string.Empty).Split(new[] { ColorCorrection.COLOR_CORRECTION_LIST_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    corrections.Add(ColorCorrection.Deserialize(item));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e.GetType() == typeof(Exception))
                {
                    // Every bad item is recorded under the BasicColorCorrection key, whatever its
                    // kind, with the item text as the error text.
                    argErrors?.Add(new SettingsParserError(nameof(ICoreVariant.BasicColorCorrection), item));
                }
            }

            var byKind = new[]
            {
                (ColorCorrection.CorrectionType.Basic, nameof(ICoreVariant.BasicColorCorrection)),
                (ColorCorrection.CorrectionType.Adv, nameof(ICoreVariant.AdvancedColorCorrections)),
                (ColorCorrection.CorrectionType.Skin, nameof(ICoreVariant.SkinColorCorrections)),
            };
            foreach (var (kind, key) in byKind)
            {
                var ofKind = corrections.Where(c => c.Type == kind).ToList();
                // A kind with no corrections in the text leaves its stored list unchanged rather
                // than clearing it.
                if (ofKind.Count > 0)
                {
                    argSet.SetValue(key, ColorCorrectionList.CreateNewList(ofKind));
                }
            }
        }

        /// <summary>
        /// '#' separates the two curves because each curve already uses both ';' and '|'.
        /// </summary>
        public static string StrChromaticAberration(ChromaticAberration argValue) =>
            StrGradationCurve(argValue.BlueCurve) + "#" + StrGradationCurve(argValue.RedCurve);

        /// <summary>
        /// The blue and red curves, "blue#red".
        /// </summary>
        public static void SetChromCurves(IPropertySet argSet, string argKey, string argText)
        {
            // Text without '#' gives one part and leaves the value unchanged. Parts after the
            // second are ignored. "#" alone stores two empty curves.
            string[] parts = (argText ?? string.Empty).Split('#');
            if (parts.Length < 2)
            {
                return;
            }

            argSet.SetValue(argKey, new ChromaticAberration { BlueCurve = ParseCurve(parts[0]), RedCurve = ParseCurve(parts[1]) });
        }

        /// <summary>
        /// Each spot as "radius;x;y;cloneX;cloneY;type", after the version (argVersion, 1 when
        /// negative) as first item.
        /// </summary>
        public static string StrSpots(IEnumerable<Spot> argSpots, int argVersion)
        {
            // The version is always the first item, even when there are no spots; version -1 gives
            // "1".
            var items = new List<string> { (argVersion < 0 ? 1 : argVersion).ToString(CultureInfo.InvariantCulture) };
            // Version 2 and one spot with radius 5 at (10,20), cloned from (30,40), of type 1,
            // give "2|5;10;20;30;40;1".
            items.AddRange((argSpots ?? Enumerable.Empty<Spot>()).Select(s => string.Join(c_partSeparator.ToString(),
                StrFloat6(s.Radius), StrFloat6(s.Position.x), StrFloat6(s.Position.y), StrFloat6(s.ClonePosition.x), StrFloat6(s.ClonePosition.y),
                ((int)s.Type).ToString(CultureInfo.InvariantCulture))));
            return string.Join(c_itemSeparator.ToString(), items);
        }

        /// <summary>
        /// The version and the spots of a text StrSpots wrote.
        /// </summary>
        public static Tuple<int, ImmutableList<Spot>> DeserializeSpots(string argText)
        {
            string[] items = (argText ?? string.Empty).Split(new[] { c_itemSeparator }, StringSplitOptions.RemoveEmptyEntries);
            // Empty text gives version 1, as StrSpots writes for a negative version. A first item
            // that is not a number gives version 0.
            int version = items.Length > 0 ? SafeParseInt(items[0]) : 1;
            // Items with fewer than six numbers are dropped. The type is read as a float and cast
            // to int before it becomes IC_SpotRemovalType.
            var spots = items.Skip(1).Select(ParseFloats).Where(p => p.Length >= 6)
                             .Select(p => new Spot(p[0], p[1], p[2], p[3], p[4], (IC_SpotRemovalType)(int)p[5]));
            return Tuple.Create(version, ImmutableList<Spot>.Create(spots));
        }

        public static void SetSpots(IPropertySet argSet, string argKey, string argText)
        {
            // The version is dropped here, and empty text stores an empty spot list.
            argSet.SetValue(argKey, DeserializeSpots(argText).Item2);
        }

        /// <summary>
        /// Each point is "id;x;y". The "R" format writes doubles so that parsing gives back the
        /// same value, unlike the fixed six decimals used elsewhere.
        /// </summary>
        public static string CorrespondingPointsStr(IEnumerable<CorrespondingPoint> argPoints) =>
            string.Join(c_itemSeparator.ToString(), (argPoints ?? Enumerable.Empty<CorrespondingPoint>()).Select(p =>
                p.Id.ToString(CultureInfo.InvariantCulture) + c_partSeparator + p.X.ToString("R", CultureInfo.InvariantCulture) + c_partSeparator + p.Y.ToString("R", CultureInfo.InvariantCulture)));

        public static void SetCorrespondingPoints(IPropertySet argSet, string argKey, string argText)
        {
            // Unlike ParseFloats, this split keeps empty parts, so "1;;2" still has three parts
            // and its empty x reads as 0. Items with fewer than three parts are dropped.
            var points = (argText ?? string.Empty).Split(new[] { c_itemSeparator }, StringSplitOptions.RemoveEmptyEntries)
                                                  .Select(i => i.Split(c_partSeparator)).Where(p => p.Length >= 3)
                                                  .Select(p => new CorrespondingPoint(SafeParseInt(p[0]), SafeParseDouble(p[1]), SafeParseDouble(p[2])));
            // A list is always stored, so empty text clears the stored points.
            argSet.SetValue(argKey, ImmutableList<CorrespondingPoint>.Create(points));
        }

        #endregion

        #region Settings files

        /// <summary>
        /// The settings of the image at argImagePath from its settings file (the newest settings
        /// folder first, then, with LoadLegacySettings, the older ones); argVersion tells which
        /// folder held it. False when none holds a settings file.
        /// </summary>
        public static bool LoadImageSettings(string argImagePath, LoadImageSettingsFlags argFlags, List<SettingsParserError> argErrors,
                                             ref SessionFileLocationsProvider.SettingsLocationVersion argVersion, string argCustomSettingsRootDir,
                                             DocumentMigrationExtraData argMigrationData, IUndoManager argUndoManager, out ImageSettings argSettings)
        {
            // LoadImageSettings reads a file only when this is false; with PackageFile set, every
            // path is skipped and the result is false.
            bool isPackage = (argFlags & LoadImageSettingsFlags.PackageFile) == LoadImageSettingsFlags.PackageFile;
            // The folder given by argVersion is tried first. The legacy folders come after it,
            // newest first, and only with LoadLegacySettings.
            var versions = new[] { argVersion }.AsEnumerable();
            if ((argFlags & LoadImageSettingsFlags.LoadLegacySettings) == LoadImageSettingsFlags.LoadLegacySettings)
            {
                versions = versions.Concat(SessionFileLocationsProvider.LegacySettingsVersionsNewestFirst);
            }

            // Distinct keeps the first occurrence, so a legacy folder equal to argVersion is not
            // tried twice and keeps its first place.
            foreach (var version in versions.Distinct())
            {
                string path = SessionFileLocationsProvider.GetLocalSettingsFilePath(argImagePath, isPackage, version, argCustomSettingsRootDir);
                if (!isPackage && File.Exists(path))
                {
                    // The first folder that has a file decides the result. If that file fails to
                    // read, the search stops there with false and an error in argErrors; older
                    // folders are not tried.
                    argSettings = ReadSettingsText(File.ReadAllText(path), path, argUndoManager, argErrors);
                    // argVersion is set only when a file is found, so the caller learns which
                    // folder held it.
                    argVersion = version;
                    return argSettings != null;
                }
            }

            argSettings = null;
            return false;
        }

        /// <summary>
        /// The settings in argImage's settings file, without touching the image.
        /// </summary>
        public static ImageSettings LoadImageSettings(ICoreImage argImage, bool argLoadLegacySettings, List<SettingsParserError> argErrors,
                                                      DocumentMigrationExtraData argMigrationData, bool argIsPackageFile, bool argReadOnly)
        {
            // The search starts at the newest folder, and the version the search finds is not
            // passed back to the caller.
            var version = SessionFileLocationsProvider.NewestSettingsLocationVersion;
            var flags = (argLoadLegacySettings ? LoadImageSettingsFlags.LoadLegacySettings : LoadImageSettingsFlags.None)
                        | (argIsPackageFile ? LoadImageSettingsFlags.PackageFile : LoadImageSettingsFlags.None)
                        | (argReadOnly ? LoadImageSettingsFlags.ReadOnlyOperation : LoadImageSettingsFlags.None);
            // A file at the image's own SettingsPath wins over the folder search. If it fails to
            // read, the result here is null, not empty settings.
            if (File.Exists(argImage.SettingsPath))
            {
                return ReadSettingsText(File.ReadAllText(argImage.SettingsPath), argImage.SettingsPath, argImage.UndoManager, argErrors);
            }

            LoadImageSettings(argImage.FullpathFilename, flags, argErrors, ref version, null, argMigrationData, argImage.UndoManager, out ImageSettings settings);
            // When no folder has a file, or the file fails to read, the caller gets empty settings
            // for the image instead of null.
            return settings ?? ImageSettings.CreateEmpty(argImage);
        }

        private static ImageSettings ReadSettingsText(string argText, string argPath, IUndoManager argUndoManager, List<SettingsParserError> argErrors)
        {
            try
            {
                // Each variant handle is wrapped as McVariant inside a VariantSettings, in the
                // order the file lists them.
                McSettingsPersistency.ReadFromString(argText, argPath, out McImage mcImage, out McVariantManagedHandle[] variants);
                return new ImageSettings(argUndoManager, (variants ?? Array.Empty<McVariantManagedHandle>()).Select(v => new VariantSettings(new McVariant(v))))
                {
                    // A file without image data still gives a usable McImage.
                    McImage = mcImage ?? new McImage(),
                };
            }
            catch (Exception e) when (e is FormatException || e is System.Xml.XmlException || e is InvalidDataException)
            {
                argErrors?.Add(new SettingsParserError(argPath, e.Message));
                return null;
            }
        }

        /// <summary>
        /// The settings file text of argImage with argVariant as its one variant.
        /// </summary>
        public static string SerializeImageAndVariant(ICoreImage argImage, ICoreVariant argVariant, string argApplicationName)
        {
            // A null image or null image settings writes an empty McImage. argVariant must not be
            // null, because its Settings are read.
            McSettingsPersistency.WriteToString(out string text, argImage?.Settings?.GetMcImageDeepCopy() ?? new McImage(),
                                                new[] { argVariant.Settings.GetMcVariantDeepCopy(true) }, argApplicationName);
            return text;
        }

        /// <summary>
        /// Writes the settings of argImage and all its variants to argSettingsFilePath (the
        /// image's settings file when null). The dirty flags are the caller's: a change made while
        /// the file is written must leave the image dirty.
        /// </summary>
        public static void WriteToFile(ICoreImage argImage, string argApplicationName, string argSettingsFilePath = null)
        {
            if (argImage == null)
            {
                return;
            }

            string path = argSettingsFilePath ?? argImage.SettingsPath;
            // The text is built in full before anything touches the disk, so a failure while
            // building it leaves the old file as it was.
            McSettingsPersistency.WriteToString(out string text, argImage.Settings?.GetMcImageDeepCopy() ?? new McImage(),
                                                argImage.CoreVariants.Select(v => v.Settings.GetMcVariantDeepCopy(true)).ToArray(), argApplicationName);
            string directory = Path.GetDirectoryName(path);
            // A path with no directory part, such as a bare file name, skips folder creation and
            // writes relative to the current directory.
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // An existing file is replaced.
            File.WriteAllText(path, text);
        }

        #endregion
    }
}
