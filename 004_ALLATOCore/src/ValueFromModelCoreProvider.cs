/*
 * Maps string keys naming image properties onto typed reads from a model-core image (McImage),
 * returning each result boxed into the caller's generic type. GetValueFromModelCore switches on
 * the key, calls the matching TryGet accessor, and for a few keys converts the raw value first:
 * dates pass through ToWinTime, width and height combine into a Size, and compensation strings go
 * through TryParseFractionOrFloat. GPS keys prefer a cached GPSCoordinates object over the image
 * when that cache holds data. Every miss, whether an unknown key or a failed read or conversion,
 * ends with default(T) and false.
 */
using System;
using System.Drawing;
using System.Globalization;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using GARTARO.ModelCoreWrapper;



namespace ALLATO.Core
{
    /// <summary>
    /// Holds only static members and no fields, so each call stands on its own and calls may come
    /// in any order.
    /// </summary>
    public class ValueFromModelCoreProvider
    {
        /// <summary>
        /// Returns true with argValue set when the key is known and its read succeeds. T must equal
        /// the runtime type boxed by the chosen case, or be object: the (T)(object) casts throw
        /// InvalidCastException on any mismatch, for example asking for double on
        /// IB_F_EXP_APERTURE, which boxes a float. The letter after IB_ does not always name that
        /// type: IB_S_EXP_DATE yields DateTime, IB_S_EXP_DIMENSIONS yields Size and IB_I_FILE_SIZE
        /// yields long. argCachedGPSCoordinates may be null; only the three GPS keys read it.
        /// </summary>
        public static bool GetValueFromModelCore<T>(McImage argModelCoreImage,
                                                    GPSCoordinates argCachedGPSCoordinates,
                                                    string argKey, out T argValue)
        {
            McImage modelCoreImage = argModelCoreImage;

            // String switch matching is ordinal and case sensitive, so a key differing in case or
            // with extra spaces reaches no case and returns false.
            switch (argKey)
            {
                case "IB_F_EXP_APERTURE" :
                     {
                         float floatValue;
                         if (modelCoreImage.TryGetExpAperture(out floatValue))
                         {
                             // Boxing to object and then casting to T lets a concrete float become
                             // the generic T without a type constraint; every case below repeats
                             // this pattern.
                             argValue = (T) (object) floatValue;
                             return true;
                         }
                     }
                    // After a failed read control leaves the block and the switch, reaching the
                    // shared default(T) and false at the end of the method.
                    break;
                case "IB_S_CAMERA_LENS" :
                     {
                         string stringValue;
                         if (modelCoreImage.TryGetCameraLens(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_CAMERA_FIRMWARE" :
                     {
                         string stringValue;
                         if (modelCoreImage.TryGetCameraFirmware(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_CAMERA_MAKE" :
                     {
                         string stringValue;
                         if (modelCoreImage.TryGetCameraMake(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_CAMERA_MODEL" :
                     {
                         string stringValue;
                         if (modelCoreImage.TryGetCameraModel(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_CAMERA_OWNER" :
                     {
                         string stringValue;
                         if (modelCoreImage.TryGetCameraOwner(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_CAMERA_SERIAL" :
                     {
                         string stringValue;
                         if (modelCoreImage.TryGetCameraSerial(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_CAMERA_SOFTWARE" :
                     {
                         string stringValue;
                         if (modelCoreImage.TryGetCameraSoftware(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_SOURCE_FILENAME" :
                     {
                         string stringValue;
                         if (modelCoreImage.TryGetSourceFilename(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_DISPLAYNAME" :
                     {
                         string stringValue;
                         if (modelCoreImage.TryGetCameraDisplayName(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_EXP_COLORSPACE" :
                     {
                         string stringValue;
                         if (modelCoreImage.TryGetExpColorSpace(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_EXP_DATE" :
                     {
                         double doubleValue;
                         if (modelCoreImage.TryGetExpDate(out doubleValue))
                         {
                             // The accessor reports the date as a double, which ToWinTime turns
                             // into the DateTime that is boxed, so callers must ask for DateTime
                             // despite the S in the key.
                             DateTime dateTimeValue = doubleValue.ToWinTime();
                             argValue = (T) (object) dateTimeValue;
                             return true;
                         }
                     }
                    break;
                case "IB_I_EXP_DRIVEMODE" :
                     {
                         int intValue;
                         if (modelCoreImage.TryGetExpDriveMode(out intValue))
                         {
                             argValue = (T) (object) intValue;
                             return true;
                         }
                     }
                    break;
                 case "IB_F_EXP_EXPOSURECOMPENSATION" :
                     {
                         string stringValue;
                         float floatValue;
                         // Compensation arrives as text and is returned only when it parses:
                         // "-1/3" fails the plain float parse and becomes about -0.333 through the
                         // fraction path, while "+0.7" parses directly to 0.7. A string that reads
                         // but does not parse gives false.
                         if (modelCoreImage.TryGetExpExposureCompensation(out stringValue)
                             && TryParseFractionOrFloat(stringValue, out floatValue))
                         {
                             argValue = (T) (object) floatValue;
                             return true;
                         }
                     }
                    break;
               case "IB_I_EXP_EXPOSUREMODE" :
                     {
                         int intValue;
                         if (modelCoreImage.TryGetExpExposureMode(out intValue))
                         {
                             argValue = (T) (object) intValue;
                             return true;
                         }
                     }
                    break;
                 case "IB_I_EXP_EXPOSUREPROG" :
                     {
                         int intValue;
                         if (modelCoreImage.TryGetExpExposureProg(out intValue))
                         {
                             argValue = (T) (object) intValue;
                             return true;
                         }
                     }
                    break;
                case "IB_F_EXP_FLASHCOMPENSATION" :
                     {
                         string stringValue;
                         float floatValue;
                         if (modelCoreImage.TryGetExpFlashCompensation(out stringValue)
                                && TryParseFractionOrFloat(stringValue, out floatValue))
                         {
                             argValue = (T) (object) floatValue;
                             return true;
                         }
                     }
                    break;
                case "IB_I_EXP_FLASHMODE" :
                     {
                         int intValue;
                         if (modelCoreImage.TryGetExpFlashMode(out intValue))
                         {
                             argValue = (T) (object) intValue;
                             return true;
                         }
                     }
                    break;
                case "IB_F_EXP_FOCALLENGTH" :
                     {
                         float floatValue;
                         if (modelCoreImage.TryGetExpFocalLength(out floatValue))
                         {
                             argValue = (T) (object) floatValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_EXP_FORMAT" :
                     {
                         string stringValue;
                         if (modelCoreImage.TryGetExpFormat(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                    break;
                case "IB_I_ISO" :
                     {
                         int intValue;
                         if (modelCoreImage.TryGetExpISO(out intValue))
                         {
                             argValue = (T) (object) intValue;
                             return true;
                         }
                     }
                    break;
                case "IB_F_EXP_SHUTTERSPEED" :
                     {
                         float floatValue;
                         if (modelCoreImage.TryGetExpShutterSpeed(out floatValue))
                         {
                             argValue = (T) (object) floatValue;
                             return true;
                         }
                     }
                    break;
                case "IB_I_EXP_WHITEBALANCE" :
                     {
                         int intValue;
                         if (modelCoreImage.TryGetExpWhiteBalance(out intValue))
                         {
                             argValue = (T) (object) intValue;
                             return true;
                         }
                     }
                    break;
                case "IB_I_FILE_SIZE" :
                     {
                         long longValue;
                         if (modelCoreImage.TryGetFileSize(out longValue))
                         {
                             // Boxed as long, so T must be long; asking for int on this key throws
                             // InvalidCastException.
                             argValue = (T) (object) longValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_EXP_DIMENSIONS" :
                     {
                         int width;
                         int height = 0;
                         // Both dimensions are required: if the width read fails, && skips the
                         // height read and the case returns false. With width 6000 and height 4000
                         // the result is Size(6000, 4000).
                         if (modelCoreImage.TryGetImageWidth(out width)
                           && modelCoreImage.TryGetImageHeight(out height))
                         {
                             Size sizeValue = new Size(width, height);
                             argValue = (T) (object) sizeValue;
                             return true;
                         }
                     }
                    break;
                case "IB_I_WIDTH" :
                     {
                         int intValue;
                         if (modelCoreImage.TryGetImageWidth(out intValue))
                         {
                             argValue = (T) (object) intValue;
                             return true;
                         }
                     }
                    break;
                case "IB_I_HEIGHT":
                     {
                         int intValue;
                         if (modelCoreImage.TryGetImageHeight(out intValue))
                         {
                             argValue = (T) (object) intValue;
                             return true;
                         }
                     }
                    break;
                case "IB_I_EXP_METERINGMODE" :
                     {
                         int intValue;
                         if (modelCoreImage.TryGetExpMeteringMode(out intValue))
                         {
                             argValue = (T) (object) intValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_MULTISHOT_SEQUENCEID" :
                     {
                         string stringValue;
                         if (modelCoreImage.TryGetMultiShotSequenceID(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                    break;
                case "IB_I_MULTISHOT_TYPE" :
                     {
                         McMultiShotType mcMultiShotTypeValue;
                         if (modelCoreImage.TryGetMultiShotType(out mcMultiShotTypeValue))
                         {
                             // Boxes the McMultiShotType enum itself, so T must be that enum type
                             // or object even though the key carries an I.
                             argValue = (T) (object) mcMultiShotTypeValue;
                             return true;
                         }
                     }
                    break;
                case "IB_I_MULTISHOT_COUNT":
                     {
                         int intValue;
                         if (modelCoreImage.TryGetMultiShotCount(out intValue))
                         {
                             argValue = (T) (object) intValue;
                             return true;
                         }
                     }
                    break;
                case "IB_I_MULTISHOT_TOTAL" :
                     {
                         int intValue;
                         if (modelCoreImage.TryGetMultiShotTotal(out intValue))
                         {
                             argValue = (T) (object) intValue;
                             return true;
                         }
                     }
                    break;
                case "IB_S_GPS_LONGITUDE" :
                     {
                         string stringValue;
                         // The cache wins whenever it is present and not empty; the image is
                         // queried only when the cache is null or empty. A non-empty cache whose
                         // Longitude is null therefore skips the image read and ends in false.
                         if (argCachedGPSCoordinates != null && !argCachedGPSCoordinates.IsEmpty)
                         {
                             stringValue = argCachedGPSCoordinates.Longitude;

                             argValue = (T) (object) stringValue;
                             // For a reference-type T this rejects a null string taken from the
                             // cache, sending control to the shared false return.
                             if (argValue != null)
                             {
                                 return true;
                             }
                         }
                         else if (modelCoreImage.TryGetGPSLongitude(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                     break;
                case "IB_S_GPS_LATITUDE" :
                     {
                         string stringValue;
                         // Same order as longitude: cached Latitude first, image read only when
                         // the cache is null or empty.
                         if (argCachedGPSCoordinates != null && !argCachedGPSCoordinates.IsEmpty)
                         {
                             stringValue = argCachedGPSCoordinates.Latitude;

                             argValue = (T) (object) stringValue;
                             if (argValue != null)
                             {
                                 return true;
                             }
                         }
                         else if (modelCoreImage.TryGetGPSLatitude(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             return true;
                         }
                     }
                     break;
                case "IB_S_GPS_ALTITUDE" :
                     {
                         string stringValue;
                         // Same cache-first order for altitude, with the null check applied on
                         // both branches.
                         if (argCachedGPSCoordinates != null && !argCachedGPSCoordinates.IsEmpty)
                         {
                             stringValue = argCachedGPSCoordinates.Altitude;

                             argValue = (T) (object) stringValue;
                             if (argValue != null)
                             {
                                 return true;
                             }
                         }
                         else if (modelCoreImage.TryGetGPSAltitude(out stringValue))
                         {
                             argValue = (T) (object) stringValue;
                             // Here the image-sourced value is also checked, so a successful read
                             // that yields a null string returns false.
                             if (argValue != null)
                             {
                                 return true;
                             }
                         }
                     }
                     break;
                case "IB_I_ASSISTED_REVIEW_EYES_STATE" :
                     {
                         // The three assisted-review keys box their own Mc enum types, so T must
                         // be that exact enum or object.
                         McAssistedReviewEyesState mcValue;
                         if (modelCoreImage.TryGetAssistedReviewEyesState(out mcValue))
                         {
                             argValue = (T) (object) mcValue;
                             return true;
                         }
                     }
                     break;
                case "IB_I_ASSISTED_REVIEW_EYES_FOCUS" :
                     {
                         McAssistedReviewEyesFocus mcValue;
                         if (modelCoreImage.TryGetAssistedReviewEyesFocus(out mcValue))
                         {
                             argValue = (T) (object) mcValue;
                             return true;
                         }
                     }
                    break;
                case "IB_I_ASSISTED_REVIEW_EXPOSURE" :
                     {
                         McAssistedReviewExposure mcValue;
                         if (modelCoreImage.TryGetAssistedReviewExposure(out mcValue))
                         {
                             argValue = (T) (object) mcValue;
                             return true;
                         }
                     }
                    break;
            }

            // Reached by any unknown key and by every case whose read or conversion failed; the
            // out parameter must be assigned before returning, hence default(T).
            argValue = default(T);
            return false;
        }

        /// <summary>
        /// Tries a culture-independent float parse first, accepting forms such as "0.7", "-1.5" or
        /// "1e-3", since NumberStyles.Float allows a sign, decimal point, exponent and surrounding
        /// white space. Only when that fails does it try a numerator/denominator fraction. When
        /// both fail, argFloatValue is 0 and the result is false.
        /// </summary>
        public static bool TryParseFractionOrFloat(string argStringValue, out float argFloatValue)
        {
            return float.TryParse(argStringValue,
                                  NumberStyles.Float, CultureInfo.InvariantCulture, out argFloatValue)
                   || TryParseFraction(argStringValue, out argFloatValue);
        }

        /// <summary>
        /// Parses "a/b" as a divided by b, turning any exception into false with argFloatValue left
        /// at 0.
        /// </summary>
        private static bool TryParseFraction(string argStringValue, out float argFloatValue)
        {
            argFloatValue = 0;

            try
            {
                // Only the first two parts are used, so "1/2/3" yields 0.5. Input with no slash
                // has a single part, so reading valueParts[1] throws and the catch returns false;
                // a null argument throws on Split and is caught the same way.
                string[] valueParts = argStringValue.Split('/');
                // These parses use the current culture, unlike the invariant parse in
                // TryParseFractionOrFloat, so the decimal separator accepted inside a fraction
                // depends on the thread's culture settings.
                float tmpValue1 = float.Parse(valueParts[0]);
                float tmpValue2 = float.Parse(valueParts[1]);
                // Float division does not throw on a zero denominator: "1/0" gives positive
                // infinity and "0/0" gives NaN, and both return true.
                argFloatValue = tmpValue1/tmpValue2;

                return true;
            }
            catch
            {
            }

            // Reached only after an exception; argFloatValue keeps the 0 set at the top.
            return false;
        }
    }
}
