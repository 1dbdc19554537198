using GARTARO.ModelCoreWrapper;
using ALLATO.Core.Interfaces;
using ALLATO.Common.ImageCore;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using ALLATO.Localization;
using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.Import.Plugins
{
    using I18N = ALLATO.Localization.I18N;

    public sealed class VariantPropertiesInjector : IVariantPropertiesInjector
    {
        private readonly IUserLog m_userLog;
        /// <summary>
        /// The maximum difference in pixels, per side, between the recorded size and the actual
        /// image size before a crop is rejected. For example, 6000x4000 against 6016x4016 differs
        /// by 16 and the crop is applied; 6048 wide differs by 48 and it is not.
        /// </summary>
        public const int IMPORT_DIMENSIONS_ALLOWED = 24;

        public VariantPropertiesInjector(IUserLog argUserLog)
        {
            m_userLog = argUserLog;
        }

        public InjectionResult Inject([NotNull] IVariant argVariant, [NotNull] ImportedVariantProperties argProperties, [NotNull] IImportParser argSerializer)
        {
            // XMP and keywords are applied first, before the other properties.
            InjectionResult result = ApplyXMPToVariant(argVariant, argProperties.Xmp, argProperties.Keywords);

            IImage image = argVariant.Image;
            if (image.IsFileAvailable)
            {
                // Presets are looked up on the image itself, so this runs only when the file is
                // available.
                result &= SetWhiteBalance(image, argVariant, argProperties.WhitebalancePreset);
            }
            else
            {
                // image is not onlinable, store these for later application
                var serializableProperties = GetPendingOfflineProperties(argProperties);
                // This branch runs before SetStyleProperties and removes temperature and tint from
                // the first style, so no custom white balance is set while the file is offline.
                argVariant.Settings.OfflineProperties = argSerializer.SerializeVariantProperties(serializableProperties);
            }

            result &= SetSimpleProperties(argVariant, argProperties);

            result &= SetStyleProperties(argVariant, argProperties);

            return result;
        }


        /// <summary>
        /// Blank XMP gives an empty set. Keywords are appended to any list the XMP already has, and
        /// the set is written only if it is not empty. Any exception is logged and returns
        /// PartialSuccess.
        /// </summary>
        private InjectionResult ApplyXMPToVariant(IVariant argVariant, string argXmp, string argKeywords)
        {
            try
            {
                IPropertySet set;
                if (argXmp.IsNullOrWhiteSpace())
                {
                    // no XMP present
                    set = new PropertySet();
                }
                else
                {
                    set = ALLATO.Core.Image.GetDefaultLayerFromXmp(argXmp, null);
                }

                if (!argKeywords.IsNullOrWhiteSpace())
                {
                    // The split does no trimming and keeps empty parts, so "a, b,,c" gives "a", "
                    // b", "" and "c".
                    string[] keywords = argKeywords.Split(',');

                    if (!set.TryGetValue("Keywords", out List<string> keywordList))
                    {
                        keywordList = new List<string>();
                    }

                    keywordList.AddRange(keywords);
                    set.SetValue("Keywords", keywordList);
                }

                if (!set.IsEmpty)
                {
                    argVariant.SetValues(set.GetValues());
                }

                return InjectionResult.FullSuccess;
            }
            catch (Exception e)
            {
                IImage image = argVariant.Image;
                m_userLog.LogWarning(
                    string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ISSUE, image.DisplayName),
                    I18N.CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_XMP + Environment.NewLine + image.FullpathFilename,
                    true);
                Log.LogException(Log.TraceLevel.Error, 0, e, "Variant property injection, failed to apply XMP.");
            }

            return InjectionResult.PartialSuccess;
        }

        /// <summary>
        /// Null or blank values leave the variant's current field unchanged. Only the crop can make
        /// the result partial.
        /// </summary>
        private InjectionResult SetSimpleProperties(IVariant argVariant, ImportedVariantProperties argProperties)
        {
            InjectionResult result = InjectionResult.FullSuccess;

            if (argProperties.ColorTag != null)
            {
                argVariant.ColorTagId = argProperties.ColorTag.Value;
            }

            if (argProperties.Rating != null)
            {
                argVariant.Rating = argProperties.Rating.Value;
            }

            if (!argProperties.Caption.IsNullOrWhiteSpace())
            {
                argVariant.IptcDescription = argProperties.Caption;
            }

            if (!argProperties.Copyright.IsNullOrWhiteSpace())
            {
                argVariant.IptcCopyrightNotice = argProperties.Copyright;
            }

            if (!argProperties.Crop.IsNullOrWhiteSpace())
            {
                if (ImagePersistency.TryParseCrop(argProperties.Crop, out CropRectangle crop))
                {
                    // A crop recorded for a noticeably different image size is not applied; the
                    // user is warned with both sizes.
                    if (InvalidImagePixelDimensions())
                    {
                        result = InjectionResult.PartialSuccess;

                        IImage image = argVariant.Image;
                        string imageSource = $"{argProperties.Width}x{argProperties.Height}";
                        string imageTarget = $"{image.ImageDimensions.Width}x{image.ImageDimensions.Height}";

                        m_userLog.LogWarning(
                            string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ISSUE, image.DisplayName),
                            string.Format(Localize.CATALOG_IMPORT_IMAGESIZE_DIFFERENCE, imageSource, imageTarget) + Environment.NewLine + image.FullpathFilename,
                            true);
                    }
                    else
                    {
                        argVariant.CropRawUnconstrained = crop;
                    }
                }
                else
                {
                    result = InjectionResult.PartialSuccess;

                    IImage image = argVariant.Image;
                    m_userLog.LogWarning(
                        string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ISSUE, image.DisplayName),
                        string.Format(I18N.CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_PROPERTY, I18N.CROP) + Environment.NewLine + image.FullpathFilename,
                        true);
                }
            }

            return result;

            // A missing recorded width or height counts as matching, so the crop is then applied.
            bool InvalidImagePixelDimensions()
            {
                if (argProperties.Height == null)
                {
                    return false;
                }

                if (argProperties.Width == null)
                {
                    return false;
                }

                return 
                    Math.Abs(argVariant.Image.ImageDimensions.Height - argProperties.Height.Value) > IMPORT_DIMENSIONS_ALLOWED ||
                    Math.Abs(argVariant.Image.ImageDimensions.Width  - argProperties.Width .Value) > IMPORT_DIMENSIONS_ALLOWED;
            }
        }

        /// <summary>
        /// A blank preset is a success with nothing changed. Otherwise the preset is matched
        /// case-insensitively on its untranslated name, and any exception in the lookup counts as a
        /// failure.
        /// </summary>
        private InjectionResult SetWhiteBalance(IImage argImage, IVariant argVariant, string argWBPreset)
        {
            if (argWBPreset.IsNullOrWhiteSpace())
            {
                return InjectionResult.FullSuccess;
            }

            bool Success()
            {
                try
                {
                    WhiteBalancePreset presetToUse = argImage
                                                     .GetWhiteBalancePresets()
                                                     .Where(p =>
                                                                argWBPreset.Equals(p.UntranslatedName, StringComparison.InvariantCultureIgnoreCase))
                                                     .FirstOrDefault();

                    if (presetToUse.IsValid)
                    {
                        argVariant.WhiteBalance = presetToUse.WhiteBalance;

                        return true;
                    }
                }
                catch (Exception e)
                {
                    Log.LogException(Log.TraceLevel.Error, 0, e, "Variant property injection, failed to set whitebalance preset");
                }

                return false;
            }

            if (!Success())
            {
                m_userLog.LogWarning(
                    string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ISSUE, argImage.DisplayName),
                    string.Format(I18N.CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_PROPERTY, I18N.WHITE_BALANCE) + Environment.NewLine + argImage.FullpathFilename,
                    true);
                return InjectionResult.PartialSuccess;
            }

            return InjectionResult.FullSuccess;
        }

        private InjectionResult SetStyleProperties(IVariant argVariant, ImportedVariantProperties argProperties)
        {
            InjectionResult result = InjectionResult.FullSuccess;

            // Null or empty Styles leaves the variant unchanged and counts as full success.
            if (argProperties.Styles == null || argProperties.Styles.Length == 0)
            {
                return result;
            }

            // note: we only pick the first style...
            IDictionary<string, object> style = argProperties.Styles[0];

            // The custom white balance is set only when both values exist and convert. If the
            // temperature fails, the tint is not tried, and one warning is written.
            if (style.TryGetValue("temperature", out object temperature) &&
                style.TryGetValue("tint", out object tint) &&
                TryConvert(temperature, I18N.KELVIN, out float temp) &&
                TryConvert(tint, I18N.TINT, out float tintvalue))
            {
                argVariant.SetCustomWhiteBalance(temp, tintvalue);
            }

            if (style.TryGetValue("exposure", out object exposure) &&
                TryConvert(exposure, I18N.EXPOSURE, out float exposureError))
            {
                argVariant.Exposure = exposureError;
            }

            if (style.TryGetValue("saturation", out object saturation) &&
                TryConvert(saturation, I18N.SATURATION, out float satValue))
            {
                argVariant.Saturation = satValue;
            }

            if (style.TryGetValue("contrast", out object contrast) &&
                TryConvert(contrast, I18N.CONTRAST, out float contrastValue))
            {
                argVariant.Contrast = contrastValue;
            }

            if (style.TryGetValue("rotation", out object rotation) &&
               TryConvert(rotation, I18N.ROTATION, out float rotationValue))
            {
                argVariant.Rotation = rotationValue;
            }

            if (style.TryGetValue("flip", out object flip) &&
                TryConverEnum(flip, I18N.FLIP, out CanvasFlip flipValue))
            {
                argVariant.Flip = flipValue;
            }
            
            return result;

            // Convert.ToSingle accepts numeric values and numeric strings and returns 0 for null,
            // so a null value succeeds as 0.
            bool TryConvert(object argVal, string argPropertyName, out float argResult)
            {
                try
                {
                    argResult = Convert.ToSingle(argVal);
                    return true;
                }
                catch
                {
                    // failed
                    IImage image = argVariant.Image;
                    m_userLog.LogWarning(
                        string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ISSUE, image.DisplayName),
                        string.Format(I18N.CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_PROPERTY, argPropertyName) + Environment.NewLine + image.FullpathFilename,
                        true);
                }

                // Writes to the captured result, so a failure in any conversion makes the whole
                // method return PartialSuccess.
                result = InjectionResult.PartialSuccess;
                argResult = 0F;

                return false;
            }

            bool TryConverEnum<T>(object argVal, string argPropertyName, out T argResult) where T : struct
            {
                // Parses the value's text case-insensitively by member name; numeric text is also
                // accepted by Enum.TryParse.
                if (!Enum.TryParse(argVal.ToString(), true, out argResult))
                {
                    // failed
                    IImage image = argVariant.Image;
                    m_userLog.LogWarning(
                        string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ISSUE, image.DisplayName),
                        string.Format(I18N.CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_PROPERTY, argPropertyName) + Environment.NewLine + image.FullpathFilename,
                        true);

                    result = InjectionResult.PartialSuccess;
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Builds the properties kept for an offline image: the preset and a single style holding
        /// only the moved temperature and tint.
        /// </summary>
        private ImportedVariantProperties GetPendingOfflineProperties(ImportedVariantProperties argProps)
        {
            Dictionary<string, object> stylesDict = new Dictionary<string, object>();
            ImportedVariantProperties properties = new ImportedVariantProperties
                                                   {
                                                       WhitebalancePreset = argProps.WhitebalancePreset,
                                                       Styles = new[] { stylesDict }
                                                   };

            void MoveStyle(string key)
            {
                IDictionary<string, object> props = argProps.Styles[0];
                if (props.TryGetValue(key, out object val))
                {
                    stylesDict[key] = val;
                    // Removing the key changes the caller's first style dictionary, which is what
                    // keeps SetStyleProperties from applying these values.
                    props.Remove(key);
                }
            }

            // Nothing moves unless there is exactly one style; null Styles also skips this,
            // leaving an empty stored style.
            if(argProps.Styles?.Length == 1)
            {
                MoveStyle("temperature");
                MoveStyle("tint");
            }

            return properties;
        }
    }
}
