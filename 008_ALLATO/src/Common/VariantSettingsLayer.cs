/*
 * Defines a catalogue of typed image-adjustment and metadata settings on top of DedicatedStorage,
 * and holds one layer's values for them. While the type initializes, each RegisterProperty call
 * places a property in a typed storage array, packs its affect and behaviour flags into a key, and
 * records its name string and optional default range. The static constructor then turns those
 * registrations into the shared Storage layout, a side lookup table of names and ranges, and four
 * key groups sorted by what a property affects. Static helpers read the flags back from any key.
 * Instances hold values plus a per-source store of string-keyed unknown settings. Registration is
 * only possible inside the static constructor, which drops the registration list when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using ALLATO.Common.ImageCore;
using ALLATO.Framework;
using ALLATO.Framework.Collections;

namespace ALLATO.Common
{
    /// <summary>
    /// Every instance is built over the same static Storage layout. The public key fields below are
    /// assigned by the static constructor, so touching any of them, or this type at all, runs the
    /// whole registration first.
    /// </summary>
    [Serializable]
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2109:ReadOnlyFieldMustBeginWithUpperCaseLetter", Justification = "Non-private static readonly fields must begin with a capital letter")]
    public class VariantSettingsLayer : DedicatedStorage
    {
        /// <summary>
        /// Indices of the typed storage arrays; each RegisterProperty call names one of them. An
        /// array's element type is fixed by the first property registered into it: ARRAY_F1,
        /// ARRAY_F2 and ARRAY_F3_TEST end up holding float, ARRAY_S1 to ARRAY_S3 string, ARRAY_I1
        /// int, ARRAY_B1 bool, ARRAY_O1 object and ARRAY_PointF PointF[]. The values 0 to 15 are
        /// all used, so the padded registration list has no null slot once registration is done.
        /// </summary>
        private const byte ARRAY_F1 = 0;
        private const byte ARRAY_F2 = 12;
        private const byte ARRAY_F3_TEST = 15;
        private const byte ARRAY_O1 = 1;
        private const byte ARRAY_B1 = 2;
        private const byte ARRAY_I1 = 9;
        private const byte ARRAY_S1 = 10;
        private const byte ARRAY_S2 = 13;
        private const byte ARRAY_S3 = 14;
        private const byte ARRAY_ColorRGB = 3;
        private const byte ARRAY_ColorXRGB = 4;
        private const byte ARRAY_PointFArray = 5;
        private const byte ARRAY_CropRectangle = 6;
        private const byte ARRAY_PointF = 7;
        private const byte ARRAY_ChromaticAberration = 8;
        private const byte ARRAY_CCArray = 11;
        /// <summary>
        /// Flag bits that RegisterProperty ORs into the ushort user data passed to
        /// GeneratePropertyKey. HasUserSettingsMaskApplied and GetPropertyAffects test these bits
        /// later. Each registration sets at most one of the three affects bits.
        /// </summary>
        private const ushort MaskIsMetadata = 0x0001;
        private const ushort MaskAffectsDetail = 0x0002;
        private const ushort MaskAffectsColor = 0x0004;
        private const ushort MaskAffectsGeometry = 0x0008;
        private const ushort MaskAffectsIsModified = 0x0010;
        private const ushort MaskIsUndoable = 0x0020;
        private const ushort MaskIsPersistable = 0x00040;
        private const ushort MaskIsLocalAdjustmentsSupported = 0x0080;

        /// <summary>
        /// Side data for one property, stored in AdditionalDataLUT under the property's key. It
        /// holds the optional default range and the name string given at registration, which
        /// GetDefaultPropertyRange and GetVariantPropertyString return.
        /// </summary>
        private struct PropertyDataLUTEntry
        {
            public readonly Range? PropertyDefaultRange;
            public readonly string VariantPropertyName;

            public PropertyDataLUTEntry(Range? propertyDefaultRange, string variantPropertyName)
            {
                this.PropertyDefaultRange = propertyDefaultRange;
                this.VariantPropertyName = variantPropertyName;
            }
        }

        /// <summary>
        /// DedicatedStorage holding PropertyDataLUTEntry values instead of settings. It is built
        /// unsealed and returns the same signature as the outer class, so the keys issued by
        /// RegisterProperty are accepted when entries are written and read.
        /// </summary>
        private class PropertyDataLUT : DedicatedStorage
        {
            public PropertyDataLUT(IArrayInfo[] dataClusters)
                : base(dataClusters, false)
            {
            }

            /// <summary>
            /// Returns the outer class's signature rather than generating one of its own, which
            /// ties the lookup table to the same key space as the settings storage.
            /// </summary>
            protected override ulong PropertySignature
            {
                get
                {
                    return mPropertySignature;
                }
            }
        }

        /// <summary>
        /// Type-erased view of one array's registrations. It lets the static constructor keep
        /// arrays of different element types in a single list, indexed by the array constant.
        /// </summary>
        private abstract class RegistrationEntryBase
        {
            public abstract IArrayInfo CreateArrayInfo(string argName);

            /// <summary>
            /// Number of properties registered so far in this array. RegisterProperty uses it as
            /// the slot index of the next key.
            /// </summary>
            public abstract short ItemsCount { get; }

            public abstract IEnumerable<KeyValuePair<ulong, PropertyDataLUTEntry>> Properties { get; }

            public abstract void AddPropertyEntry(ulong key, string equivalentPropertyName, Range? propertyDefualtRange);
        }

        /// <summary>
        /// Collects the properties registered into one array whose elements are of type T, keyed by
        /// generated property key. Its count is both the array size and the next free slot.
        /// </summary>
        private class RegistrationEntry<T> : RegistrationEntryBase
        {
            private readonly Dictionary<ulong, PropertyDataLUTEntry> m_entryRegisteredProperties = new Dictionary<ulong, PropertyDataLUTEntry>();

            public override IArrayInfo CreateArrayInfo(string argName)
            {
                // Sizes the array to the number of properties registered so far, so it only gives
                // the full size when called after all registrations. The double cast through
                // object succeeds only for a T that EqualityComparer implements; any other element
                // type throws InvalidCastException here, so adding a new element type also needs a
                // new comparer interface.
                return DedicatedStorage.CreateArrayInfo<T>(argName, (short)m_entryRegisteredProperties.Count, (IEqualityComparer<T>)(object)EqualityComparer.Instance);
            }

            public override IEnumerable<KeyValuePair<ulong, PropertyDataLUTEntry>> Properties
            {
                get
                {
                    return m_entryRegisteredProperties;
                }
            }

            public override short ItemsCount
            {
                get
                {
                    return (short)m_entryRegisteredProperties.Count;
                }
            }

            /// <summary>
            /// Registers one key with its name and range. Called only by RegisterProperty, after
            /// that method has generated the key from the current count.
            /// </summary>
            public override void AddPropertyEntry(ulong key, string equivalentPropertyString, Range? propertyDefaultRange)
            {
                // Caps each array at 32 properties. Because this runs inside the static
                // constructor, a 33rd registration into one array surfaces to callers as a
                // TypeInitializationException.
                if (m_entryRegisteredProperties.Count == 32)
                {
                    throw new InvalidOperationException("Array is full!");
                }

                // Dictionary.Add throws on a key that is already present; the static constructor
                // separately rejects a key that turns up in two arrays.
                m_entryRegisteredProperties.Add(key, new PropertyDataLUTEntry(propertyDefaultRange, equivalentPropertyString));
            }
        }

        /// <summary>
        /// Single comparer implementing IEqualityComparer for every element type used by the
        /// storage arrays and by the lookup table; CreateArrayInfo casts it to the interface it
        /// needs. Value types and strings compare by value, while object, PointF[] and
        /// ColorCorrectionList compare by reference.
        /// </summary>
        private class EqualityComparer :
            IEqualityComparer<byte>,
            IEqualityComparer<float>,
            IEqualityComparer<object>,
            IEqualityComparer<bool>,
            IEqualityComparer<int>,
            IEqualityComparer<string>,
            IEqualityComparer<ColorRGB>,
            IEqualityComparer<ColorXRGB>,
            IEqualityComparer<PointF>,
            IEqualityComparer<PointF[]>,
            IEqualityComparer<CropRectangle>,
            IEqualityComparer<ChromaticAberration>,
            IEqualityComparer<OpenCore.ColorCorrectionList>,
            IEqualityComparer<PropertyDataLUTEntry>
        {
            /// <summary>
            /// The private constructor makes this field the only instance ever created.
            /// </summary>
            public static readonly EqualityComparer Instance = new EqualityComparer();

            private EqualityComparer()
            {
            }

            bool IEqualityComparer<byte>.Equals(byte argX, byte argY)
            {
                return argX == argY;
            }

            int IEqualityComparer<byte>.GetHashCode(byte argObj)
            {
                return argObj;
            }

            bool IEqualityComparer<float>.Equals(float argX, float argY)
            {
                // Floats count as equal when they differ by less than 0.00001 in absolute terms.
                // For example, 1.000001 and 1.000005 (difference 0.000004) are equal, while 1.0
                // and 1.0001 are not.
                return Math.Abs(argX - argY) < 0.00001d;
            }

            int IEqualityComparer<float>.GetHashCode(float argObj)
            {
                return argObj.GetHashCode();
            }


            /// <summary>
            /// Plain objects compare by reference, so two distinct objects with the same contents
            /// are treated as different values.
            /// </summary>
            bool IEqualityComparer<object>.Equals(object argX, object argY)
            {
                return object.ReferenceEquals(argX, argY);
            }

            int IEqualityComparer<object>.GetHashCode(object argObj)
            {
                // A null reference hashes to 0.
                return argObj != null ? argObj.GetHashCode() : 0;
            }

            bool IEqualityComparer<bool>.Equals(bool argX, bool argY)
            {
                return argX == argY;
            }

            int IEqualityComparer<bool>.GetHashCode(bool argObj)
            {
                // true hashes to 0 and false to 1.
                return argObj ? 0 : 1;
            }

            bool IEqualityComparer<int>.Equals(int argX, int argY)
            {
                return argX == argY;
            }

            int IEqualityComparer<int>.GetHashCode(int argObj)
            {
                return argObj;
            }

            bool IEqualityComparer<string>.Equals(string argX, string argY)
            {
                // String.Equals(string, string) compares ordinally and is case-sensitive, and two
                // nulls are equal.
                return String.Equals(argX, argY);
            }

            int IEqualityComparer<string>.GetHashCode(string argObj)
            {
                return !object.ReferenceEquals(argObj, null) ? argObj.GetHashCode() : 0;
            }

            bool IEqualityComparer<ColorRGB>.Equals(ColorRGB argX, ColorRGB argY)
            {
                return argX == argY;
            }

            int IEqualityComparer<ColorRGB>.GetHashCode(ColorRGB argObj)
            {
                return argObj.GetHashCode();
            }

            bool IEqualityComparer<ColorXRGB>.Equals(ColorXRGB argX, ColorXRGB argY)
            {
                return argX.Equals(argY);
            }

            int IEqualityComparer<ColorXRGB>.GetHashCode(ColorXRGB argObj)
            {
                return argObj.GetHashCode();
            }

            bool IEqualityComparer<PointF>.Equals(PointF argX, PointF argY)
            {
                return argX == argY;
            }

            int IEqualityComparer<PointF>.GetHashCode(PointF argObj)
            {
                return argObj.GetHashCode();
            }

            /// <summary>
            /// Curves compare by reference. A new array holding the same points therefore counts as
            /// a different value from the one already stored.
            /// </summary>
            bool IEqualityComparer<PointF[]>.Equals(PointF[] argX, PointF[] argY)
            {
                return object.ReferenceEquals(argX, argY);
            }

            int IEqualityComparer<PointF[]>.GetHashCode(PointF[] argObj)
            {
                return !object.ReferenceEquals(argObj, null) ? argObj.GetHashCode() : 0;
            }

            bool IEqualityComparer<CropRectangle>.Equals(CropRectangle argX, CropRectangle argY)
            {
                return argX == argY;
            }

            int IEqualityComparer<CropRectangle>.GetHashCode(CropRectangle argObj)
            {
                return argObj.GetHashCode();
            }

            bool IEqualityComparer<ChromaticAberration>.Equals(ChromaticAberration argX, ChromaticAberration argY)
            {
                return argX == argY;
            }

            int IEqualityComparer<ChromaticAberration>.GetHashCode(ChromaticAberration argObj)
            {
                return argObj.GetHashCode();
            }

            /// <summary>
            /// Color correction lists also compare by reference, not by their contents.
            /// </summary>
            bool IEqualityComparer<OpenCore.ColorCorrectionList>.Equals(OpenCore.ColorCorrectionList argX, OpenCore.ColorCorrectionList argY)
            {
                return object.ReferenceEquals(argX, argY);
            }

            int IEqualityComparer<OpenCore.ColorCorrectionList>.GetHashCode(OpenCore.ColorCorrectionList argObj)
            {
                return !object.ReferenceEquals(argObj, null) ? argObj.GetHashCode() : 0;
            }

            /// <summary>
            /// Uses the struct's default Equals, which compares both fields, the range and the
            /// name.
            /// </summary>
            bool IEqualityComparer<PropertyDataLUTEntry>.Equals(PropertyDataLUTEntry argX, PropertyDataLUTEntry argY)
            {
                return argX.Equals(argY);
            }

            int IEqualityComparer<PropertyDataLUTEntry>.GetHashCode(PropertyDataLUTEntry argObj)
            {
                return argObj.GetHashCode();
            }
        }

        /// <summary>
        /// Names what a property influences. RegisterProperty maps each value other than Nothing to
        /// one mask bit. The declaration order, from Nothing up to Geometry, matches the precedence
        /// GetMaxPropertyAffects uses, from lowest to highest.
        /// </summary>
        public enum PropertyAffects
        {
            Nothing,
            Detail,
            Color,
            Geometry
        }

        /// <summary>
        /// Every registered key, sorted by its affects flag, built at the end of the static
        /// constructor. GetMaxPropertyAffects tests a key set against the first three of these
        /// groups.
        /// </summary>
        public static readonly MultiPropertyKey PropertiesAffectingGeometryMultiPropertyKey;
        public static readonly MultiPropertyKey PropertiesAffectingColorMultiPropertyKey;
        public static readonly MultiPropertyKey PropertiesAffectingDetailMultiPropertyKey;
        public static readonly MultiPropertyKey PropertiesAffectingNothingMultiPropretyKey;

        /// <summary>
        /// Registration list indexed by array constant, with null for indices no property has used
        /// yet. Its initializer runs before the static constructor body. The body empties it and
        /// sets it to null at the end, and that null is what stops later registrations.
        /// </summary>
        private static readonly List<RegistrationEntryBase> mRegisteredProperties = new List<RegistrationEntryBase>();
        /// <summary>
        /// Generated once, before the static constructor body runs. It is passed to every
        /// GeneratePropertyKey and ReadUserData call here, and both PropertySignature overrides
        /// return it, so the settings storage and the lookup table share one key space.
        /// </summary>
        private static readonly ulong mPropertySignature = DedicatedStorage.GeneratePropertySignature();

        /// <summary>
        /// Assigned by RegisterProperty in the static constructor. A key left at 0 marks a
        /// registration refused because its element type did not match the target array.
        /// </summary>
        public static readonly ulong ColorProfileKey;
        public static readonly ulong FilmCurveKey;

        public static readonly ulong BwEnabledKey;
        public static readonly ulong BwRedKey;
        public static readonly ulong BwYellowKey;
        public static readonly ulong BwBlueKey;
        public static readonly ulong BwGreenKey;
        public static readonly ulong BwCyanKey;
        public static readonly ulong BwMagentaKey;
        public static readonly ulong BwLightHueKey;
        public static readonly ulong BwLightSaturationKey;
        public static readonly ulong BwDarkHueKey;
        public static readonly ulong BwDarkSaturationKey;

        public static readonly ulong WhiteBalanceKey;
        public static readonly ulong ColorBalanceKey;
        public static readonly ulong ExposureKey;
        public static readonly ulong ContrastKey;
        public static readonly ulong BrightnessKey;
        public static readonly ulong SaturationKey;
        public static readonly ulong ShadowRecoveryKey;
        public static readonly ulong HighlightRecoveryKey;

        public static readonly ulong MidtoneKey;
        public static readonly ulong ShadowKey;
        public static readonly ulong HighlightKey;
        public static readonly ulong TargetShadowKey;
        public static readonly ulong TargetHighlightKey;

        public static readonly ulong GradationCurveRedKey;
        public static readonly ulong GradationCurveGreenKey;
        public static readonly ulong GradationCurveBlueKey;
        public static readonly ulong GradationCurveKey;

        public static readonly ulong UnsharpMaskAmountKey;
        public static readonly ulong UnsharpMaskRadiusKey;
        public static readonly ulong UnsharpMaskThresholdKey;
        public static readonly ulong ColorNoiseReductionAmountKey;
        public static readonly ulong NoiseReductionAmountKey;
        public static readonly ulong BandingReductionAmountKey;
        public static readonly ulong CleanNoiseAmountKey;
        public static readonly ulong SurfaceSmoothnessAmountKey;
        public static readonly ulong FineGrainAmountKey;

        public static readonly ulong RotationKey;
        public static readonly ulong FlipKey;

        public static readonly ulong CropRawUnconstrainedKey;

        public static readonly ulong FocalLengthKey;
        public static readonly ulong ApertureKey;
        public static readonly ulong ShiftKey;
        public static readonly ulong ShiftDirectionKey;
        public static readonly ulong TiltKey;
        public static readonly ulong TiltDirectionKey;
        public static readonly ulong LensShiftXYKey;

        public static readonly ulong ChromaticAberrationCustomKey;
        public static readonly ulong ChromaticAberrationLensKey;
        public static readonly ulong ChromaticAberrationEnabledKey;
        public static readonly ulong ChromaticAberrationOriginKey;
        public static readonly ulong ChromaticAberrationCustomNameKey;
        public static readonly ulong ChromaticAberrationValidKey;

        public static readonly ulong PurpleFringingKey;
        public static readonly ulong PurpleFringingValidKey;

        public static readonly ulong LensLightFallOffAmountKey;
        public static readonly ulong LensLightFallOffCurveKey;
        public static readonly ulong LensLightFallOffValidKey;

        public static readonly ulong LensLccLightFalloffKey;
        public static readonly ulong LensLccDustRemovalEnabledKey;
        public static readonly ulong LensLccLightFalloffValidKey;
        public static readonly ulong LensLccDustRemovalValidKey;
        public static readonly ulong LensLccLightFalloffAmountKey;
        public static readonly ulong LensLccBitmapHashKey;

        public static readonly ulong LensRadialBlurValidKey;
        public static readonly ulong LensRadialBlurAmountKey;
        public static readonly ulong LensRadialBlurRadialCurveKey;
        public static readonly ulong LensRadialBlurTransverseCurveKey;

        public static readonly ulong LensOpticCenterEnabledKey;
        public static readonly ulong LensOpticCenterKey;

        public static readonly ulong LensChromaFringingRedShiftCurveKey;
        public static readonly ulong LensChromaFringingRedRaCurveKey;
        public static readonly ulong LensChromaFringingRedStrengthCurveKey;
        public static readonly ulong LensChromaFringingBlueShiftCurveKey;
        public static readonly ulong LensChromaFringingBlueRaCurveKey;
        public static readonly ulong LensChromaFringingBlueStrengthCurveKey;

        public static readonly ulong LensGeometricAberrationValidKey;
        public static readonly ulong LensGeometricAberrationCurveKey;
        public static readonly ulong LensGeometricAberrationAmountKey;

        public static readonly ulong LensIdKey;
        public static readonly ulong LensRevisionIdKey;

        public static readonly ulong LensColorCastKey;
        public static readonly ulong LensColorCastValidKey;

        public static readonly ulong LensVignettingAmountKey;
        public static readonly ulong LensVignettingEnabledKey;
        public static readonly ulong LensVignettingCenterKey;
        public static readonly ulong LensVignettingShapeKey;

        public static readonly ulong KeystoneAmountKey;
        public static readonly ulong KeystoneAspectKey;
        public static readonly ulong KeystoneFocalLengthKey;
        public static readonly ulong KeystoneHKey;
        public static readonly ulong KeystoneVKey;
        public static readonly ulong KeystoneTiltXKey;
        public static readonly ulong KeystoneTiltYKey;

        public static readonly ulong AllowDistortedCornersKey;
        public static readonly ulong AllowCropOutsideOfImageKey;

        public static readonly ulong SkinColorCorrectionsKey;
        public static readonly ulong SelectedSkinColorCorrectionKey;
        public static readonly ulong AdvancedColorCorrectionsKey;
        public static readonly ulong SelectedAdvancedColorCorrectionKey;
        public static readonly ulong BasicColorCorrectionKey;
        public static readonly ulong SelectedBasicColorCorrectionKey;

        public static readonly ulong RatingKey;
        public static readonly ulong ColorTagIdKey;

        // IPTC contact 
        public static readonly ulong IptcContactCreatorKey;
        public static readonly ulong IptcContactCreatorTitleKey;
        public static readonly ulong IptcContactAddressKey;
        public static readonly ulong IptcContactCityKey;
        public static readonly ulong IptcContactStateKey;
        public static readonly ulong IptcContactPostCodeKey;
        public static readonly ulong IptcContactCountryKey;
        public static readonly ulong IptcContactPhonesKey;
        public static readonly ulong IptcContactEmailKey;
        public static readonly ulong IptcContactWebSiteKey;
        
        // IPTC content
        public static readonly ulong IptcContentHeadlineKey;
        public static readonly ulong IptcContentDescriptionKey;
        public static readonly ulong IptcContentSubjectCodeKey;
        public static readonly ulong IptcContentDescriptionWriterKey;
        public static readonly ulong IptcContentSupplementalCategoriesKey;
        public static readonly ulong IptcContentCategoryKey;

        // IPTC image
        public static readonly ulong IptcImageDateCreatedKey;
        public static readonly ulong IptcImageIntelGenreKey;
        public static readonly ulong IptcImageSceneKey;
        public static readonly ulong IptcImageLocationKey;
        public static readonly ulong IptcImageCityKey;
        public static readonly ulong IptcImageStateKey;
        public static readonly ulong IptcImageCountryKey;
        public static readonly ulong IptcImageCountryCodeKey;
        
        // IPTC status
        public static readonly ulong IptcStatusTitleKey;
        public static readonly ulong IptcStatusJobIDKey;
        public static readonly ulong IptcStatusInstructionsKey;
        public static readonly ulong IptcStatusProviderKey;
        public static readonly ulong IptcStatusSourceKey;
        public static readonly ulong IptcStatusCopyRightNoticeKey;
        public static readonly ulong IptcStatusUsageTermsKey;

        // IPTC getty          
        public static readonly ulong IptcGettyPersonalityKey;
        public static readonly ulong IptcGettyParentMEIDKey;
        public static readonly ulong IptcGettyOriginalFileNameKey;

        public static readonly ulong MoireAmountKey;
        public static readonly ulong MoirePatternKey;
        public static readonly ulong ClarityKey;
        public static readonly ulong ClarityStructureKey;
        public static readonly ulong ClarityPunchAmountKey;
        public static readonly ulong ClarityMethodKey;

        public static readonly ulong LocalAdjustmentsLayersKey;
        public static readonly ulong LCCIDKey;
        public static readonly ulong SpotsKey;
        public static readonly ulong CorrespondingPointsKey;

        public static readonly ulong Test1Key;
        public static readonly ulong Test2Key;
        public static readonly ulong Test3Key;
        public static readonly ulong Test4Key;
        public static readonly ulong Test5Key;
        public static readonly ulong Test6Key;
        public static readonly ulong Test7Key;
        public static readonly ulong Test8Key;

        /// <summary>
        /// One IArrayInfo per array index, shared by every instance through the private constructor
        /// and built once in the static constructor.
        /// </summary>
        private static readonly IArrayInfo[] Storage;
        /// <summary>
        /// Maps each property key to its PropertyDataLUTEntry. Filled once in the static
        /// constructor and read by GetVariantPropertyString and GetDefaultPropertyRange.
        /// </summary>
        private static readonly DedicatedStorage AdditionalDataLUT;
        /// <summary>
        /// Shared instance created with the sealing flag set. IsEmptyInstance checks for it by
        /// reference, and IsEmpty always reports it as empty.
        /// </summary>
        public static readonly VariantSettingsLayer EmptyInstance;
        /// <summary>
        /// True for local adjustments layers. IsKeyValid then accepts only keys carrying the
        /// local-adjustments flag.
        /// </summary>
        private readonly bool m_isLocalAdjustments;
        /// <summary>
        /// Last key handed out by RegisterUnknownSettingsSource, shared by all instances. At 0 no
        /// source exists yet, so valid source keys run from 1 up to this value.
        /// </summary>
        private static int mLastAssignedUnknownSettingSourceKey = 0;
        /// <summary>
        /// Unknown settings grouped by source key, each group a name-to-value map. Stays null until
        /// the first AddUnknowSettingEntry call.
        /// </summary>
        private Dictionary<int, Dictionary<string, object>> mUnknownProperties;

        /// <summary>
        /// Within one array, the order of registrations sets the slot index in each key. Moving,
        /// inserting or removing a registration therefore changes the keys of the later properties
        /// in the same array. After the registrations, the body builds Storage and the lookup
        /// table, then the affects groups, then EmptyInstance, in that order.
        /// </summary>
        static VariantSettingsLayer()
        {
            // ARRAY_O1, data type object
            ColorProfileKey = RegisterProperty<object>(ARRAY_O1, PropertyAffects.Color, "ColorProfile");
            // ColorProfileKey took slot 0 of ARRAY_O1, so FilmCurveKey gets slot 1.
            FilmCurveKey = RegisterProperty<object>(ARRAY_O1, PropertyAffects.Color, "FilmCurve");

            // ARRAY_B1, data type bool
            BwEnabledKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Color, "BwEnabled");
            // The black-and-white channel values are floats kept in ARRAY_F2; only BwEnabled is a
            // bool. BwRed is the first registration into ARRAY_F2, so it fixes that array's
            // element type as float and takes slot 0.
            BwRedKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Color, "BwRed", new Range(-100, 100));
            BwYellowKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Color, "BwYellow", new Range(-100, 100));
            BwBlueKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Color, "BwBlue", new Range(-100, 100));
            BwGreenKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Color, "BwGreen", new Range(-100, 100));
            BwCyanKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Color, "BwCyan", new Range(-100, 100));
            BwMagentaKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Color, "BwMagenta", new Range(-100, 100));
            // Hue ranges span 0 to 360, and saturation ranges span 0 to 100.
            BwLightHueKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Color, "BwLightHue", new Range(0, 360));
            BwLightSaturationKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Color, "BwLightSaturation", new Range(0, 100));
            BwDarkHueKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Color, "BwDarkHue", new Range(0, 360));
            BwDarkSaturationKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Color, "BwDarkSaturation", new Range(0, 100));

            // ARRAY_CRGB, data type ColorRGB
            WhiteBalanceKey = RegisterProperty<ColorRGB>(ARRAY_ColorRGB, PropertyAffects.Color, "WhiteBalance");
            // The two ColorRGB properties fill ARRAY_ColorRGB at slots 0 and 1.
            ColorBalanceKey = RegisterProperty<ColorRGB>(ARRAY_ColorRGB, PropertyAffects.Color, "ColorBalance");

            // ARRAY_F1, data type float
            ExposureKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Color, "Exposure", new Range(-2.5f, 2.5f));
            // ExposureKey, the first float registered in ARRAY_F1, took slot 0, so ContrastKey
            // gets slot 1. With the default flags, ContrastKey's user data is Undoable 0x20 |
            // AffectsIsModified 0x10 | Persistable 0x40 | Color 0x04, which is 0x74.
            ContrastKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Color, "Contrast", new Range(-50.0f, 50.0f));
            BrightnessKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Color, "Brightness", new Range(-50.0f, 50.0f));
            SaturationKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Color, "Saturation", new Range(-100.0f, 100.0f));
            ShadowRecoveryKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Color, "ShadowRecovery", new Range(0.0f, 100.0f));
            HighlightRecoveryKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Color, "HighlightRecovery", new Range(0.0f, 100.0f));

            // ARRAY_CXRGB, data type ColorXRGB
            MidtoneKey = RegisterProperty<ColorXRGB>(ARRAY_ColorXRGB, PropertyAffects.Color, "Midtone");
            // The five ColorXRGB properties share ARRAY_ColorXRGB, each in registration order.
            ShadowKey = RegisterProperty<ColorXRGB>(ARRAY_ColorXRGB, PropertyAffects.Color, "Shadow");
            HighlightKey = RegisterProperty<ColorXRGB>(ARRAY_ColorXRGB, PropertyAffects.Color, "Highlight");
            TargetShadowKey = RegisterProperty<ColorXRGB>(ARRAY_ColorXRGB, PropertyAffects.Color, "TargetShadow");
            TargetHighlightKey = RegisterProperty<ColorXRGB>(ARRAY_ColorXRGB, PropertyAffects.Color, "TargetHighlight");

            // ARRAY_PFARRAY, data type PointF[]
            GradationCurveRedKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Color, "GradationCurveRed");
            // The gradation curves are PointF[] values, compared by reference.
            GradationCurveGreenKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Color, "GradationCurveGreen");
            GradationCurveBlueKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Color, "GradationCurveBlue");
            GradationCurveKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Color, "GradationCurve");

            // Sharpening and noise settings are flagged Detail, so on their own they make
            // GetMaxPropertyAffects return Detail.
            UnsharpMaskAmountKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Detail, "UnsharpMaskAmount", new Range(0.0f, 500.0f));
            UnsharpMaskRadiusKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Detail, "UnsharpMaskRadius", new Range(0.2f, 2.5f));
            UnsharpMaskThresholdKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Detail, "UnsharpMaskThreshold", new Range(0.0f, 12.0f));
            ColorNoiseReductionAmountKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Detail, "ColorNoiseReductionAmount", new Range(0.0f, 100.0f));
            NoiseReductionAmountKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Detail, "NoiseReductionAmount", new Range(0.0f, 100.0f));
            // Registered without a range, so GetDefaultPropertyRange returns null for this key.
            BandingReductionAmountKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Detail, "BandingReductionAmount");
            CleanNoiseAmountKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Detail, "CleanNoiseAmount", new Range(0.0f, 100.0f));
            SurfaceSmoothnessAmountKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Detail, "SurfaceSmoothnessAmount", new Range(0.0f, 100.0f));
            FineGrainAmountKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Detail, "FineGrainAmount", new Range(0.0f, 100.0f));

            // Rotation and Flip have no range and are the first Geometry properties, so a key set
            // holding either of them makes GetMaxPropertyAffects return Geometry.
            RotationKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Geometry, "Rotation");
            FlipKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Geometry, "Flip");

            // The only property in ARRAY_CropRectangle, so it sits at slot 0.
            CropRawUnconstrainedKey = RegisterProperty<CropRectangle>(ARRAY_CropRectangle, PropertyAffects.Geometry, "CropRawUnconstrained");

            // These optical values are flagged Nothing. They land in
            // PropertiesAffectingNothingMultiPropretyKey, so a key set holding only them makes
            // GetMaxPropertyAffects return Nothing.
            FocalLengthKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Nothing, "FocalLength", new Range(0.0f, 1000000.0f));
            ApertureKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Nothing, "Aperture", new Range(0.0f, 1000000.0f));
            ShiftKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Nothing, "Shift", new Range(0.0f, 100.0f));
            ShiftDirectionKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Nothing, "ShiftDirection", new Range(0.0f, 100.0f));
            TiltKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Nothing, "Tilt", new Range(0.0f, 100.0f));
            TiltDirectionKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Nothing, "TiltDirection", new Range(0.0f, 100.0f));
            // ARRAY_PointF receives PointF[] here. This first registration fixes that element
            // type, so registering a plain PointF into the same array later would be refused and
            // return 0.
            LensShiftXYKey = RegisterProperty<PointF[]>(ARRAY_PointF, PropertyAffects.Nothing, "LensShiftXY");

            // The Valid flags in this and the following lens groups are registered as Nothing,
            // while the values they accompany mostly affect Detail.
            ChromaticAberrationCustomKey = RegisterProperty<ChromaticAberration>(ARRAY_ChromaticAberration, PropertyAffects.Detail, "ChromaticAberrationCustom");
            ChromaticAberrationLensKey = RegisterProperty<ChromaticAberration>(ARRAY_ChromaticAberration, PropertyAffects.Detail, "ChromaticAberrationLens");
            ChromaticAberrationEnabledKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Detail, "ChromaticAberrationEnabled");
            // The first int registration, which fixes ARRAY_I1 as int and takes slot 0.
            ChromaticAberrationOriginKey = RegisterProperty<int>(ARRAY_I1, PropertyAffects.Detail, "ChromaticAberrationOrigin");
            // The first string registration, which fixes ARRAY_S1 as string and takes slot 0.
            ChromaticAberrationCustomNameKey = RegisterProperty<string>(ARRAY_S1, PropertyAffects.Detail, "ChromaticAberrationCustomName");
            ChromaticAberrationValidKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Nothing, "ChromaticAberrationValid");

            PurpleFringingKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Detail, "PurpleFringing");
            PurpleFringingValidKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Nothing, "PurpleFringingValid");

            // Fall-off, radial blur and geometric aberration amounts share the range 0 to 120 in
            // ARRAY_F2.
            LensLightFallOffAmountKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Detail, "LensLightFallOffAmount", new Range(0.0f, 120.0f));
            // This curve is flagged Nothing even though its amount is flagged Detail.
            LensLightFallOffCurveKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Nothing, "LensLightFallOffCurve");
            LensLightFallOffValidKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Nothing, "LensLightFallOffValid");

            LensLccLightFalloffKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Detail, "LensLccLightFalloff");
            LensLccDustRemovalEnabledKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Detail, "LensLccDustRemovalEnabled");
            LensLccLightFalloffValidKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Nothing, "LensLccLightFalloffValid");
            LensLccDustRemovalValidKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Nothing, "LensLccDustRemovalValid");
            LensLccLightFalloffAmountKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Detail, "LensLccLightFalloffAmount", new Range(0.0f, 120.0f));
            // A string flagged Nothing, stored with the lens identifiers in ARRAY_S1.
            LensLccBitmapHashKey = RegisterProperty<string>(ARRAY_S1, PropertyAffects.Nothing, "LensLccBitmapHash");

            LensRadialBlurValidKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Nothing, "LensRadialBlurValid");
            LensRadialBlurAmountKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Detail, "LensRadialBlurAmount", new Range(0.0f, 120.0f));
            LensRadialBlurRadialCurveKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Nothing, "LensRadialBlurRadialCurve");
            LensRadialBlurTransverseCurveKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Nothing, "LensRadialBlurTransverseCurve");

            LensOpticCenterEnabledKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Nothing, "LensOpticCenterEnabled");
            LensOpticCenterKey = RegisterProperty<PointF[]>(ARRAY_PointF, PropertyAffects.Nothing, "LensOpticCenter");

            LensChromaFringingRedShiftCurveKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Nothing, "LensChromaFringingRedShiftCurve");
            LensChromaFringingRedRaCurveKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Nothing, "LensChromaFringingRedRaCurve");
            LensChromaFringingRedStrengthCurveKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Nothing, "LensChromaFringingRedStrengthCurve");
            LensChromaFringingBlueShiftCurveKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Nothing, "LensChromaFringingBlueShiftCurve");
            LensChromaFringingBlueRaCurveKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Nothing, "LensChromaFringingBlueRaCurve");
            LensChromaFringingBlueStrengthCurveKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Nothing, "LensChromaFringingBlueStrengthCurve");

            LensGeometricAberrationValidKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Nothing, "LensGeometricAberrationValid");
            // Unlike the other lens curves, this curve is flagged Geometry, as is its amount on
            // the next line.
            LensGeometricAberrationCurveKey = RegisterProperty<PointF[]>(ARRAY_PointFArray, PropertyAffects.Geometry, "LensGeometricAberrationCurve");
            LensGeometricAberrationAmountKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Geometry, "LensGeometricAberrationAmount", new Range(0.0f, 120.0f));

            // Lens identifiers are strings in ARRAY_S1 flagged Nothing, so changing them does not
            // raise GetMaxPropertyAffects.
            LensIdKey = RegisterProperty<string>(ARRAY_S1, PropertyAffects.Nothing, "LensId");
            LensRevisionIdKey = RegisterProperty<string>(ARRAY_S1, PropertyAffects.Nothing, "LensRevisionId");

            LensColorCastKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Detail, "LensColorCast");
            LensColorCastValidKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Nothing, "LensColorCastValid");
            
            // Vignetting settings are flagged Color; the amount spans -4 to 4, and the center and
            // shape are ints.
            LensVignettingAmountKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Color, "LensVignettingAmount", new Range(-4.0f, 4.0f));
            LensVignettingEnabledKey = RegisterProperty<bool>(ARRAY_B1, PropertyAffects.Color, "LensVignettingEnabled");
            LensVignettingCenterKey = RegisterProperty<int>(ARRAY_I1, PropertyAffects.Color, "LensVignettingCenter");
            LensVignettingShapeKey = RegisterProperty<int>(ARRAY_I1, PropertyAffects.Color, "LensVignettingShape");

            // Most keystone values are floats in ARRAY_F2 with ranges of plus or minus 5.5, and
            // all of them are flagged Geometry.
            KeystoneAmountKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Geometry, "KeystoneAmount", new Range(-5.5f, 5.5f));
            KeystoneAspectKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Geometry, "KeystoneAspect", new Range(-0.5f, 0.5f));
            // KeystoneFocalLength sits in ARRAY_F1 rather than ARRAY_F2. Both arrays hold floats,
            // so only its key differs.
            KeystoneFocalLengthKey = RegisterProperty<float>(ARRAY_F1, PropertyAffects.Geometry, "KeystoneFocalLength", new Range(0.0f, 10.0f));
            KeystoneHKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Geometry, "KeystoneH", new Range(-5.5f, 5.5f));
            KeystoneVKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Geometry, "KeystoneV", new Range(-5.5f, 5.5f));
            KeystoneTiltXKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Geometry, "KeystoneTiltX", new Range(-5.5f, 5.5f));
            KeystoneTiltYKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Geometry, "KeystoneTiltY", new Range(-5.5f, 5.5f));

            // Int settings flagged Geometry.
            AllowDistortedCornersKey = RegisterProperty<int>(ARRAY_I1, PropertyAffects.Geometry, "AllowDistortedCorners");
            AllowCropOutsideOfImageKey = RegisterProperty<int>(ARRAY_I1, PropertyAffects.Geometry, "AllowCropOutsideOfImage");

            // The three correction lists go into ARRAY_CCArray and compare by reference. Each is
            // paired with an int in ARRAY_I1.
            SkinColorCorrectionsKey = RegisterProperty<OpenCore.ColorCorrectionList>(ARRAY_CCArray, PropertyAffects.Detail, "SkinColorCorrections");
            SelectedSkinColorCorrectionKey = RegisterProperty<int>(ARRAY_I1, PropertyAffects.Detail, "SelectedSkinColorCorrection");
            AdvancedColorCorrectionsKey = RegisterProperty<OpenCore.ColorCorrectionList>(ARRAY_CCArray, PropertyAffects.Detail, "AdvancedColorCorrections");
            SelectedAdvancedColorCorrectionKey = RegisterProperty<int>(ARRAY_I1, PropertyAffects.Detail, "SelectedAdvancedColorCorrection");
            BasicColorCorrectionKey = RegisterProperty<OpenCore.ColorCorrectionList>(ARRAY_CCArray, PropertyAffects.Detail, "BasicColorCorrection");
            SelectedBasicColorCorrectionKey = RegisterProperty<int>(ARRAY_I1, PropertyAffects.Detail, "SelectedBasicColorCorrection");

            // Passes a null range and isMetadata true, keeping the other flags at their defaults.
            // The user data is 0x01 | 0x20 | 0x10 | 0x40 = 0x71, so IsMetadataProperty returns
            // true and GetPropertyAffects returns Nothing.
            RatingKey = RegisterProperty<int>(ARRAY_I1, PropertyAffects.Nothing, "Rating", null, true);
            ColorTagIdKey = RegisterProperty<int>(ARRAY_I1, PropertyAffects.Nothing, "ColorTagId", null, true);

            // All IPTC strings are metadata. ARRAY_S2 takes the 16 contact and content entries and
            // ARRAY_S3 the 18 image, status and getty entries, which keeps both arrays under the
            // 32-entry cap.
            IptcContactCreatorKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContactCreator", null, true);
            IptcContactCreatorTitleKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContactCreatorTitle", null, true);
            IptcContactAddressKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContactAddress", null, true);
            IptcContactCityKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContactCity", null, true);
            IptcContactStateKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContactState", null, true);
            IptcContactPostCodeKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContactPostCode", null, true);
            IptcContactCountryKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContactCountry", null, true);
            IptcContactPhonesKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContactPhones", null, true);
            IptcContactEmailKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContactEmail", null, true);
            IptcContactWebSiteKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContactWebSite", null, true);
            IptcContentHeadlineKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContentHeadline", null, true);
            IptcContentDescriptionKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContentDescription", null, true);
            IptcContentSubjectCodeKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContentSubjectCode", null, true);
            IptcContentDescriptionWriterKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcContentDescriptionWriter", null, true);
            // The registered name string, not the field name, is what GetVariantPropertyString
            // returns; here it is "IptcSupplementalCategories".
            IptcContentSupplementalCategoriesKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcSupplementalCategories", null, true);
            IptcContentCategoryKey = RegisterProperty<string>(ARRAY_S2, PropertyAffects.Nothing, "IptcCategory", null, true);
            // The first registration into ARRAY_S3, so this key takes slot 0 there.
            IptcImageDateCreatedKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcImageDateCreated", null, true);
            IptcImageIntelGenreKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcImageIntelGenre", null, true);
            IptcImageSceneKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcImageSceneProperty", null, true);  // Don't change the name to IptcImageScene, because there is already a Scene with different correspondance in both direction
            IptcImageLocationKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcImageLocation", null, true);
            IptcImageCityKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcImageCityProperty", null, true);   // Don't change the name to IptcImageCity, because there is already a city with different correspondance in both direction
            IptcImageStateKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcImageStateProperty", null, true);   // Don't change the name to IptcImageStateeKey, because there is already a State with different correspondance in both direction
            IptcImageCountryKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcImageCountry", null, true);
            IptcImageCountryCodeKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcImageCountryCode", null, true);
            IptcStatusTitleKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcStatusTitle", null, true);
            IptcStatusJobIDKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcStatusJobID", null, true);
            IptcStatusInstructionsKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcStatusInstructions", null, true);
            IptcStatusProviderKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcStatusProvider", null, true);
            IptcStatusSourceKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcStatusSource", null, true);
            IptcStatusCopyRightNoticeKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcStatusCopyRightNotice", null, true);
            IptcStatusUsageTermsKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcStatusUsageTerms", null, true);
            IptcGettyPersonalityKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcGettyPersonality", null, true);
            IptcGettyParentMEIDKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcGettyParentMEID", null, true);
            IptcGettyOriginalFileNameKey = RegisterProperty<string>(ARRAY_S3, PropertyAffects.Nothing, "IptcGettyOriginalFileName", null, true);

            // MoirePattern's range runs from 4 to 80, while the other Moire and Clarity floats run
            // from 0 to 100.
            MoireAmountKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Detail, "MoireAmount", new Range(0, 100));
            MoirePatternKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Detail, "MoirePattern", new Range(4, 80));
            ClarityKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Detail, "Clarity", new Range(0, 100));
            ClarityStructureKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Detail, "ClarityStructure", new Range(0, 100));
            ClarityPunchAmountKey = RegisterProperty<float>(ARRAY_F2, PropertyAffects.Detail, "ClarityPunchAmount", new Range(0, 100));
            // The only int property registered with a range, 0 to 1.
            ClarityMethodKey = RegisterProperty<int>(ARRAY_I1, PropertyAffects.Detail, "ClarityMethod", new Range(0, 1));
            
            // The positional arguments give a null range, isMetadata false, isPersistable true,
            // isUndoable false and affectsIsModified true, and leave isLocalAdjustmentsSupported
            // false. The user data is 0x40 | 0x10 | 0x02 = 0x52, so IsUndoableProperty returns
            // false for this key.
            LocalAdjustmentsLayersKey = RegisterProperty<object>(ARRAY_O1, PropertyAffects.Detail, "LocalAdjustmentsLayers", null, false, true, false, true);
            // The name string registered here is "Lccid".
            LCCIDKey = RegisterProperty<string>(ARRAY_S1, PropertyAffects.Nothing, "Lccid");
            
            // Stored as an object under the name string "SpotRemovalList".
            SpotsKey = RegisterProperty<object>(ARRAY_O1, PropertyAffects.Detail, "SpotRemovalList");
            CorrespondingPointsKey = RegisterProperty<object>(ARRAY_O1, PropertyAffects.Nothing, "CorrespondingPoints");

            // Eight float Detail properties in the range -100 to 100 fill ARRAY_F3_TEST at slots 0
            // to 7.
            Test1Key = RegisterProperty<float>(ARRAY_F3_TEST, PropertyAffects.Detail, "Test1", new Range(-100, 100));
            Test2Key = RegisterProperty<float>(ARRAY_F3_TEST, PropertyAffects.Detail, "Test2", new Range(-100, 100));
            Test3Key = RegisterProperty<float>(ARRAY_F3_TEST, PropertyAffects.Detail, "Test3", new Range(-100, 100));
            Test4Key = RegisterProperty<float>(ARRAY_F3_TEST, PropertyAffects.Detail, "Test4", new Range(-100, 100));
            Test5Key = RegisterProperty<float>(ARRAY_F3_TEST, PropertyAffects.Detail, "Test5", new Range(-100, 100));
            Test6Key = RegisterProperty<float>(ARRAY_F3_TEST, PropertyAffects.Detail, "Test6", new Range(-100, 100));
            Test7Key = RegisterProperty<float>(ARRAY_F3_TEST, PropertyAffects.Detail, "Test7", new Range(-100, 100));
            Test8Key = RegisterProperty<float>(ARRAY_F3_TEST, PropertyAffects.Detail, "Test8", new Range(-100, 100));

            // The list was padded up to each array index used, so size is the highest index plus
            // one, which is 16 with the constants above.
            int size = mRegisteredProperties.Count;
            Storage = new IArrayInfo[size];

            // Parallel to Storage: the same indices, holding lookup entries instead of settings.
            IArrayInfo[] lutEntryClusters = new IArrayInfo[size];

            // Collects every accepted key across all arrays. It detects duplicates and then serves
            // as the master key list for the lookup table and the affects groups.
            var differentDefaultRangedKeys = new Dictionary<ulong, PropertyDataLUTEntry>();

            // Walks the arrays by index, so Storage[i] and lutEntryClusters[i] always describe the
            // same array.
            for (int i = 0; i < Storage.Length; i++)
            {
                IArrayInfo arrayInfo;
                RegistrationEntryBase regEntry = mRegisteredProperties[i];
                // A slot that no property registered still gets a zero-size byte array, so Storage
                // has no null entry at any index.
                if (regEntry == null)
                {
                    arrayInfo = DedicatedStorage.CreateArrayInfo<byte>("INVALID ARRAY (no data)", 0, EqualityComparer.Instance);
                }
                else
                {
                    // Names the array by its index; for example, ARRAY_F2 becomes "Data array 12".
                    arrayInfo = regEntry.CreateArrayInfo(String.Format("Data array {0}", i));

                    foreach (KeyValuePair<ulong, PropertyDataLUTEntry> kvp in regEntry.Properties)
                    {
                        // Zero keys are kept out of the lookup table and the affects groups.
                        if (kvp.Key != 0)
                        {
                            if (!differentDefaultRangedKeys.ContainsKey(kvp.Key))
                            {
                                differentDefaultRangedKeys.Add(kvp.Key, kvp.Value);
                            }
                            else
                            {
                                // A key found in two arrays aborts type initialization. Within one
                                // array, Dictionary.Add has already rejected duplicates.
                                throw new InvalidOperationException(String.Format("ERROR : Duplicate property found! {0}", kvp.Key));
                            }

                        }
                    }
                }

                Storage[i] = arrayInfo;
                // The lookup cluster copies the name and design size of the data array, so every
                // slot that exists in Storage also exists in the lookup table.
                lutEntryClusters[i] = DedicatedStorage.CreateArrayInfo<PropertyDataLUTEntry>(arrayInfo.Name, arrayInfo.ArrayDesignSize, EqualityComparer.Instance);
            }

            // Built only after every cluster is ready, because its layout is fixed at
            // construction.
            AdditionalDataLUT = new PropertyDataLUT(lutEntryClusters);

            foreach (KeyValuePair<ulong, PropertyDataLUTEntry> kvp in differentDefaultRangedKeys)
            {
                // Stores each property's name and range under the key used for the property's
                // value.
                AdditionalDataLUT.SetValue(kvp.Key, kvp.Value);
            }

            // The key sets grouped by what the properties affect, read by GetMaxPropertyAffects.
            PropertiesAffectingGeometryMultiPropertyKey = CreateMultiPropertyKey(differentDefaultRangedKeys.Keys.Where(k => GetPropertyAffects(k) == PropertyAffects.Geometry));
            PropertiesAffectingColorMultiPropertyKey = CreateMultiPropertyKey(differentDefaultRangedKeys.Keys.Where(k => GetPropertyAffects(k) == PropertyAffects.Color));
            PropertiesAffectingDetailMultiPropertyKey = CreateMultiPropertyKey(differentDefaultRangedKeys.Keys.Where(k => GetPropertyAffects(k) == PropertyAffects.Detail));
            PropertiesAffectingNothingMultiPropretyKey = CreateMultiPropertyKey(differentDefaultRangedKeys.Keys.Where(k => GetPropertyAffects(k) == PropertyAffects.Nothing));

            // Has to come after Storage is assigned, because the private constructor passes
            // Storage to the base constructor.
            EmptyInstance = new VariantSettingsLayer(false, true);

            // Once the list is null, RegisterProperty throws on entry, so properties can only be
            // registered from within this constructor.
            mRegisteredProperties.Clear();
            mRegisteredProperties = null;
        }

        /// <summary>
        /// Creates an ordinary layer that is neither a local adjustments layer nor sealed.
        /// </summary>
        public VariantSettingsLayer()
            : this(false, false)
        {
        }

        /// <summary>
        /// For derived layers. Passing true restricts IsKeyValid to keys flagged as supporting
        /// local adjustments.
        /// </summary>
        protected VariantSettingsLayer(bool isLocalAdjustmensLayer)
            : this(isLocalAdjustmensLayer, false)
        {
        }

        /// <summary>
        /// Copies the layer kind and the unknown settings, and leaves the stored values to the base
        /// copy constructor.
        /// </summary>
        public VariantSettingsLayer(VariantSettingsLayer other)
            : base(other)
        {
            m_isLocalAdjustments = other.m_isLocalAdjustments;
            // The new outer dictionary refers to the same inner dictionaries as the source.
            // Entries added later under a source key present in both layers therefore show up in
            // both, while a source key added to only one layer gets its own map.
            mUnknownProperties = (other.mUnknownProperties != null) ? new Dictionary<int, Dictionary<string, object>>(other.mUnknownProperties) : null;
        }

        /// <summary>
        /// Every other constructor and EmptyInstance pass through here. The second flag is handed
        /// to the base as the sealing flag.
        /// </summary>
        private VariantSettingsLayer(bool isLocalAdjustmentsLayer, bool initializeAsSealed)
            : base(Storage, initializeAsSealed)
        {
            m_isLocalAdjustments = isLocalAdjustmentsLayer;
        }

        /// <summary>
        /// Finds or creates the array's registration entry, checks the element type, builds the
        /// flag mask, generates a key from the array index, the next slot index, the mask and the
        /// signature, then records the name and range under that key. With the defaults, a property
        /// is persistable, undoable, affects IsModified, is not metadata and does not support local
        /// adjustments.
        /// </summary>
        private static ulong RegisterProperty<T>(byte array, PropertyAffects affects, string equivalentPropertyString, Range? defaultRange = null, bool isMetadata = false, bool isPersistable = true, bool isUndoable = true, bool affectsIsModified = true, bool isLocalAdjustmentsSupported = false)
        {
            // Fires for any call made after the static constructor has nulled the list.
            if (mRegisteredProperties == null)
            {
                throw new InvalidOperationException("This method can be called only before static constructor executes...");
            }

            // Pads the list so that index array exists. For example, the first call, with ARRAY_O1
            // = 1 on an empty list, adds two nulls and leaves Count at 2.
            while (mRegisteredProperties.Count <= array)
            {
                mRegisteredProperties.Add(null);
            }

            // A null slot means this is the first property for the array, and its type T becomes
            // the array's element type.
            RegistrationEntryBase regEntry = mRegisteredProperties[array];
            if (regEntry == null)
            {
                regEntry = new RegistrationEntry<T>();
                mRegisteredProperties[array] = regEntry;
            }
            else
            {
                // A different element type for an existing array is refused: the mismatch is
                // logged, nothing is added, and the caller's key field stays 0.
                if (!(regEntry is RegistrationEntry<T>))
                {
                    Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.ColorCorrection, String.Format("ERROR : Unable to register property to array of different type {0} in {1}", typeof(T), regEntry.GetType()));
                    return 0;
                }
            }

            // Each requested behaviour sets its own bit; for example, isMetadata and isPersistable
            // alone give 0x0041.
            ushort userDataMask = 0x0000;
            if (isMetadata)
            {
                userDataMask |= MaskIsMetadata;
            }

            if (isUndoable)
            {
                userDataMask |= MaskIsUndoable;
            }

            if (affectsIsModified)
            {
                userDataMask |= MaskAffectsIsModified;
            }
    
            if (isPersistable)
            {
                userDataMask |= MaskIsPersistable; 
            }

            if (isLocalAdjustmentsSupported)
            {
                userDataMask |= MaskIsLocalAdjustmentsSupported; 
            }

            // Only one affects bit is ever set, and Nothing leaves all three clear.
            ushort affectsMask = 0x000;
            switch (affects)
            {
                case PropertyAffects.Detail:
                    affectsMask = MaskAffectsDetail;
                    break;
                case PropertyAffects.Color:
                    affectsMask = MaskAffectsColor;
                    break;
                case PropertyAffects.Geometry:
                    affectsMask = MaskAffectsGeometry;
                    break;
                case PropertyAffects.Nothing:
                    break;
                default:
                    // Only reached with a value outside the four declared members, such as a cast
                    // integer.
                    throw new ArgumentOutOfRangeException("affects");
            }

            userDataMask |= affectsMask;

            // The slot is the count before this property is added, so the first property in an
            // array gets slot 0. The 32-entry cap keeps the byte cast in range.
            ulong entryKey = DedicatedStorage.GeneratePropertyKey(array, (byte)(regEntry.ItemsCount), userDataMask, mPropertySignature);

            // Has to follow key generation. Adding the entry first would raise the count and shift
            // this property's slot by one.
            regEntry.AddPropertyEntry(entryKey, equivalentPropertyString, defaultRange);

            return entryKey;
        }

        /// <summary>
        /// Returns true, if this instance is the shared empty instance.
        /// </summary>
        public bool IsEmptyInstance
        {
            // Compares by reference, so a layer built from EmptyInstance with the copy constructor
            // is not the empty instance.
            get
            {
                return ReferenceEquals(this, EmptyInstance);
            }
        }

        /// <summary>
        /// Returns true if any unknown settings are present in the adjustment layer, otherwise false.
        /// </summary>
        public bool HasUnrecognizedSettings { get; private set; }

        /// <summary>
        /// Registers a unknown settings source and returns the unknown setting registration key.
        /// </summary>
        /// <returns>The unknown setting registration key.</returns>
        public static int RegisterUnknownSettingsSource()
        {
            // The increment is atomic, so concurrent callers each get a distinct key. The first
            // call returns 1.
            return System.Threading.Interlocked.Increment(ref mLastAssignedUnknownSettingSourceKey);
        }

        /// <summary>
        /// Adds a key-value pair to the unknown settings container identified by the unknown setting registration key.
        /// </summary>
        /// <param name="unknownSettingSourceRegistrationKey">The unknown setting registration key.</param>
        /// <param name="key">Key of the key-value pair to add.</param>
        /// <param name="value">Value of the key-value pair to add.</param>
        /// <param name="isUnknownItem">A flag indicating whether the new item is an unknown setting item.</param>
        public void AddUnknowSettingEntry(int unknownSettingSourceRegistrationKey, string key, object value, bool isUnknownItem)
        {
            // Only keys already handed out are accepted; 0, negative values and keys not yet
            // issued throw.
            if ((unknownSettingSourceRegistrationKey <= 0) || (unknownSettingSourceRegistrationKey > mLastAssignedUnknownSettingSourceKey))
            {
                throw new ArgumentException("Invarid registration key", "unknownSettingSourceRegistrationKey");
            }

            // A null or empty item key throws; values, however, may be null.
            if (String.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Invalid item key - empty values are not supported", "key");
            }

            // The outer map is only created once the first entry arrives, which keeps layers
            // without unknown settings at null.
            mUnknownProperties = mUnknownProperties ?? new Dictionary<int, Dictionary<string, object>>(1);

            Dictionary<string, object> unknownSettingEntry;
            // Each new source key gets its own name-to-value map.
            if (!mUnknownProperties.TryGetValue(unknownSettingSourceRegistrationKey, out unknownSettingEntry))
            {
                unknownSettingEntry = new Dictionary<string, object>(1);
                mUnknownProperties[unknownSettingSourceRegistrationKey] = unknownSettingEntry;
            }

            // The indexer overwrites a value already stored under the same name, so the last write
            // wins.
            unknownSettingEntry[key] = value;
            // The flag only ever turns on here: adding an item with isUnknownItem false never
            // clears it.
            HasUnrecognizedSettings |= isUnknownItem;
        }

        /// <summary>
        /// Returns an enuemrator over the unknown items stored in the container identified by the unknown setting registration key.
        /// </summary>
        /// <param name="unknownSettingSourceRegistrationKey">The unknown setting registration key.</param>
        /// <returns>An enumerator over the unknown items stored in the container.</returns>
        public IEnumerable<KeyValuePair<string, object>> ReadUnknownSettings(int unknownSettingSourceRegistrationKey)
        {
            // As an iterator, this method runs none of its checks until enumeration starts. Unlike
            // the other unknown-settings methods, an invalid source key yields an empty sequence
            // instead of throwing.
            if ((unknownSettingSourceRegistrationKey > 0) && (unknownSettingSourceRegistrationKey <= mLastAssignedUnknownSettingSourceKey) && (mUnknownProperties != null))
            {
                Dictionary<string, object> unknownSettingEntry;
                if (mUnknownProperties.TryGetValue(unknownSettingSourceRegistrationKey, out unknownSettingEntry))
                {
                    // Enumerates the live map, so adding an entry for the same source during
                    // enumeration makes the Dictionary enumerator throw.
                    foreach (var kvp in unknownSettingEntry)
                    {
                        yield return kvp;
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether an unknown item is stored in the container identified by the unknown setting registration key.
        /// </summary>
        /// <param name="unknownSettingSourceRegistrationKey">The unknown setting registration key.</param>
        /// <param name="key">The key to search for.</param>
        /// <returns>Returns true if an unknown item is stored in the container using the specified key, otherwise false.</returns>
        public bool IsUnknownEntryPresent(int unknownSettingSourceRegistrationKey, string key)
        {
            // Validates its arguments the same way AddUnknowSettingEntry does, throwing on an
            // invalid source key or an empty item key.
            if ((unknownSettingSourceRegistrationKey <= 0) || (unknownSettingSourceRegistrationKey > mLastAssignedUnknownSettingSourceKey))
            {
                throw new ArgumentException("Invarid registration key", "unknownSettingSourceRegistrationKey");
            }

            if (String.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Invalid item key - empty values are not supported", "key");
            }

            // Returns false when no unknown settings exist yet or the source has none, without
            // creating any map.
            return (this.mUnknownProperties != null) && this.mUnknownProperties.ContainsKey(unknownSettingSourceRegistrationKey) && this.mUnknownProperties[unknownSettingSourceRegistrationKey].ContainsKey(key);
        }

        /// <summary>
        /// Returns true, if this is the shared empty instance or the underlying storage is empty.
        /// </summary>
        public sealed override bool IsEmpty
        {
            get
            {
                // The empty instance counts as empty whatever its base storage reports.
                return (IsEmptyInstance || base.IsEmpty);
            }
        }

        protected override ulong PropertySignature
        {
            // Returns the signature shared with the lookup table, so keys generated here are the
            // ones this storage accepts.
            get { return mPropertySignature; }
        }

        public sealed override bool IsKeyValid(ulong argKey)
        {
            // The base check runs first. Its rejection stands for every layer kind.
            if (!base.IsKeyValid(argKey))
            {
                return false;
            }
            // Ordinary layers accept any key the base accepts. Local adjustments layers
            // additionally need the 0x0080 bit in the key's user data.
            return !m_isLocalAdjustments || IsLocalAdjustmentsSupportedProperty(argKey);
        }

        /// <summary>
        /// True only when ReadUserData succeeds with this class's signature and every bit of the
        /// mask is set.
        /// </summary>
        private static bool HasUserSettingsMaskApplied(ulong key, ushort userDataMask)
        {
            ushort userData;
            // For example, Rating's user data 0x71 passes the check for MaskIsMetadata 0x0001 and
            // fails it for MaskIsLocalAdjustmentsSupported 0x0080.
            return ReadUserData(key, mPropertySignature, out userData) && (userData & userDataMask) == userDataMask;
        }

        /// <summary>
        /// Tests the 0x0080 bit, which IsKeyValid requires on local adjustments layers.
        /// </summary>
        public static bool IsLocalAdjustmentsSupportedProperty(ulong key)
        {
            return HasUserSettingsMaskApplied(key, MaskIsLocalAdjustmentsSupported);
        }

        /// <summary>
        /// Tests the 0x0001 bit, which is set on the rating, color tag and IPTC keys.
        /// </summary>
        public static bool IsMetadataProperty(ulong key)
        {
            return HasUserSettingsMaskApplied(key, MaskIsMetadata);
        }

        public static bool IsUndoableProperty(ulong key)
        {
            return HasUserSettingsMaskApplied(key, MaskIsUndoable);
        }

        public static bool IsPersistableProperty(ulong key)
        {
            return HasUserSettingsMaskApplied(key, MaskIsPersistable);
        }

        /// <summary>
        /// Tests the 0x0010 bit, which the default arguments of RegisterProperty set.
        /// </summary>
        public static bool AffectsIsModified(ulong key)
        {
            return HasUserSettingsMaskApplied(key, MaskAffectsIsModified);
        }

        /// <summary>
        /// Returns Nothing when the key's user data cannot be read, as well as when no affects bit
        /// is set.
        /// </summary>
        public static PropertyAffects GetPropertyAffects(ulong key)
        {
            ushort userData;
            if (!ReadUserData(key, mPropertySignature, out userData))
            {
                return PropertyAffects.Nothing;
            }

            // Tests Color, then Detail, then Geometry. Keys registered here carry at most one of
            // these bits, so the order only matters for user data with more than one set.
            if ((userData & MaskAffectsColor) == MaskAffectsColor)
            {
                return PropertyAffects.Color;
            }

            if ((userData & MaskAffectsDetail) == MaskAffectsDetail)
            {
                return PropertyAffects.Detail;
            }

            if ((userData & MaskAffectsGeometry) == MaskAffectsGeometry)
            {
                return PropertyAffects.Geometry;
            }

            return PropertyAffects.Nothing;
        }

        /// <summary>
        /// Returns the name string given at registration; for example, IptcImageSceneKey yields
        /// "IptcImageSceneProperty".
        /// </summary>
        public static string GetVariantPropertyString(ulong propertyKey)
        {
            var lutEntry = AdditionalDataLUT.GetValue<PropertyDataLUTEntry>(propertyKey);

            string result = lutEntry.VariantPropertyName;

            return result;
        }

        /// <summary>
        /// Reduces a key set to the strongest effect any of its keys has, with precedence Geometry
        /// over Color over Detail over Nothing.
        /// </summary>
        public static PropertyAffects GetMaxPropertyAffects(MultiPropertyKey keys)
        {
            // A null or empty key set counts as affecting nothing.
            if (keys == null || keys.PropertiesCount == 0)
            {
                return PropertyAffects.Nothing;
            }

            // The groups are tested from strongest to weakest, so a set holding both a Rotation
            // key and an Exposure key reports Geometry.
            if (PropertiesAffectingGeometryMultiPropertyKey.ContainsAny(keys))
            {
                return PropertyAffects.Geometry;
            }

            if (PropertiesAffectingColorMultiPropertyKey.ContainsAny(keys))
            {
                return PropertyAffects.Color;
            }
            if (PropertiesAffectingDetailMultiPropertyKey.ContainsAny(keys))
            {
                return PropertyAffects.Detail;
            }

            return PropertyAffects.Nothing;
        }

        /// <summary>
        /// Reads the range given at registration from the lookup table. For example, ExposureKey
        /// yields -2.5 to 2.5, and RotationKey yields null because it was registered without a
        /// range.
        /// </summary>
        public static Range? GetDefaultPropertyRange(ulong propertyKey)
        {
            var lutEntry = AdditionalDataLUT.GetValue<PropertyDataLUTEntry>(propertyKey);

            Range? result = lutEntry.PropertyDefaultRange;

            return result;
        }
    }
}
