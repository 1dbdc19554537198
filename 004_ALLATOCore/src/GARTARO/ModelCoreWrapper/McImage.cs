/*
 * Gives the facts the model keeps about an image (camera, exposure, size, GPS, multi-shot and
 * assisted review values) one fixed-type accessor pair each, on top of McDictionary's id-to-value
 * map. Each pair uses its McImageProperty member cast to int as the key, stores through SetUntyped
 * and reads through the base TryGet, so a getter succeeds only when the boxed value has exactly
 * the type its setter takes. Because McImage is a McDictionary, the inherited generic setters
 * reach the same keys and can replace these values with other types.
 */
namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// What the model knows of an image itself (camera, exposure, size, GPS, multi-shot and assisted
    /// review values read from its file), kept as typed values by <see cref="McImageProperty"/> id.
    /// A value that was never set reads as absent.
    /// </summary>
    public class McImage : McDictionary
    {
        /// <summary>
        /// Starts empty, so every TryGet accessor returns false with a default value until its
        /// setter runs.
        /// </summary>
        public McImage()
        {
        }

        /// <summary>
        /// Copies the map through the base constructor, so later sets on either image leave the
        /// other unchanged.
        /// </summary>
        public McImage(McImage argSource)
            : base(argSource)
        {
        }

        /// <summary>
        /// The values this class's own setters store are strings, numbers and enums, none of which
        /// can change once boxed, so for them the copy shares nothing; a PointF[] or
        /// List&lt;string&gt; stored through an inherited setter would still be shared by both
        /// images.
        /// </summary>
        public McImage DeepCopy()
        {
            return new McImage(this);
        }

        public bool TryGetExpAperture(out float argValue)
        {
            // Stored as a float; a double or int put under this id, e.g. through SetUntyped, makes
            // this return false with 0.
            return TryGet((int)McImageProperty.ExpAperture, out argValue);
        }

        public void SetExpAperture(float argValue)
        {
            // Overwrites any earlier value under this id, whatever its type.
            SetUntyped((int)McImageProperty.ExpAperture, argValue);
        }

        public bool TryGetCameraLens(out string argValue)
        {
            return TryGet((int)McImageProperty.CameraLens, out argValue);
        }

        /// <summary>
        /// A null lens name is still stored and counts as set for IsPropertySet, but
        /// TryGetCameraLens then returns false, since TryGet does not match null.
        /// </summary>
        public void SetCameraLens(string argValue)
        {
            SetUntyped((int)McImageProperty.CameraLens, argValue);
        }

        public bool TryGetCameraFirmware(out string argValue)
        {
            return TryGet((int)McImageProperty.CameraFirmware, out argValue);
        }

        public void SetCameraFirmware(string argValue)
        {
            SetUntyped((int)McImageProperty.CameraFirmware, argValue);
        }

        public bool TryGetCameraMake(out string argValue)
        {
            return TryGet((int)McImageProperty.CameraMake, out argValue);
        }

        public void SetCameraMake(string argValue)
        {
            SetUntyped((int)McImageProperty.CameraMake, argValue);
        }

        public bool TryGetCameraModel(out string argValue)
        {
            return TryGet((int)McImageProperty.CameraModel, out argValue);
        }

        public void SetCameraModel(string argValue)
        {
            SetUntyped((int)McImageProperty.CameraModel, argValue);
        }

        public bool TryGetCameraOwner(out string argValue)
        {
            return TryGet((int)McImageProperty.CameraOwner, out argValue);
        }

        public void SetCameraOwner(string argValue)
        {
            SetUntyped((int)McImageProperty.CameraOwner, argValue);
        }

        public bool TryGetCameraSerial(out string argValue)
        {
            return TryGet((int)McImageProperty.CameraSerial, out argValue);
        }

        public void SetCameraSerial(string argValue)
        {
            SetUntyped((int)McImageProperty.CameraSerial, argValue);
        }

        public bool TryGetCameraSoftware(out string argValue)
        {
            return TryGet((int)McImageProperty.CameraSoftware, out argValue);
        }

        public void SetCameraSoftware(string argValue)
        {
            SetUntyped((int)McImageProperty.CameraSoftware, argValue);
        }

        public bool TryGetSourceFilename(out string argValue)
        {
            return TryGet((int)McImageProperty.SourceFilename, out argValue);
        }

        public void SetSourceFilename(string argValue)
        {
            SetUntyped((int)McImageProperty.SourceFilename, argValue);
        }

        public bool TryGetCameraDisplayName(out string argValue)
        {
            return TryGet((int)McImageProperty.CameraDisplayName, out argValue);
        }

        public void SetCameraDisplayName(string argValue)
        {
            SetUntyped((int)McImageProperty.CameraDisplayName, argValue);
        }

        public bool TryGetExpColorSpace(out string argValue)
        {
            return TryGet((int)McImageProperty.ExpColorSpace, out argValue);
        }

        public void SetExpColorSpace(string argValue)
        {
            SetUntyped((int)McImageProperty.ExpColorSpace, argValue);
        }

        /// <summary>
        /// Kept as a double; a float stored under the same id would not read back here, as TryGet
        /// does not widen.
        /// </summary>
        public bool TryGetExpDate(out double argValue)
        {
            return TryGet((int)McImageProperty.ExpDate, out argValue);
        }

        public void SetExpDate(double argValue)
        {
            SetUntyped((int)McImageProperty.ExpDate, argValue);
        }

        /// <summary>
        /// Drive, exposure, program, flash, white balance and metering modes are raw ints; this
        /// class maps none of them to names or checks their range.
        /// </summary>
        public bool TryGetExpDriveMode(out int argValue)
        {
            return TryGet((int)McImageProperty.ExpDriveMode, out argValue);
        }

        public void SetExpDriveMode(int argValue)
        {
            SetUntyped((int)McImageProperty.ExpDriveMode, argValue);
        }

        /// <summary>
        /// Exposure compensation is kept as text, not a number, so no arithmetic or range check
        /// happens here.
        /// </summary>
        public bool TryGetExpExposureCompensation(out string argValue)
        {
            return TryGet((int)McImageProperty.ExpExposureCompensation, out argValue);
        }

        public void SetExpExposureCompensation(string argValue)
        {
            SetUntyped((int)McImageProperty.ExpExposureCompensation, argValue);
        }

        public bool TryGetExpExposureMode(out int argValue)
        {
            return TryGet((int)McImageProperty.ExpExposureMode, out argValue);
        }

        public void SetExpExposureMode(int argValue)
        {
            SetUntyped((int)McImageProperty.ExpExposureMode, argValue);
        }

        public bool TryGetExpExposureProg(out int argValue)
        {
            return TryGet((int)McImageProperty.ExpExposureProg, out argValue);
        }

        public void SetExpExposureProg(int argValue)
        {
            SetUntyped((int)McImageProperty.ExpExposureProg, argValue);
        }

        public bool TryGetExpFlashCompensation(out string argValue)
        {
            return TryGet((int)McImageProperty.ExpFlashCompensation, out argValue);
        }

        public void SetExpFlashCompensation(string argValue)
        {
            SetUntyped((int)McImageProperty.ExpFlashCompensation, argValue);
        }

        public bool TryGetExpFlashMode(out int argValue)
        {
            return TryGet((int)McImageProperty.ExpFlashMode, out argValue);
        }

        public void SetExpFlashMode(int argValue)
        {
            SetUntyped((int)McImageProperty.ExpFlashMode, argValue);
        }

        public bool TryGetExpFocalLength(out float argValue)
        {
            return TryGet((int)McImageProperty.ExpFocalLength, out argValue);
        }

        public void SetExpFocalLength(float argValue)
        {
            SetUntyped((int)McImageProperty.ExpFocalLength, argValue);
        }

        public bool TryGetExpFormat(out string argValue)
        {
            return TryGet((int)McImageProperty.ExpFormat, out argValue);
        }

        public void SetExpFormat(string argValue)
        {
            SetUntyped((int)McImageProperty.ExpFormat, argValue);
        }

        /// <summary>
        /// ISO is an int while aperture, focal length and shutter speed are floats, so asking for
        /// ISO through the inherited TryGetFloat with id 20 returns false.
        /// </summary>
        public bool TryGetExpISO(out int argValue)
        {
            return TryGet((int)McImageProperty.ExpISO, out argValue);
        }

        public void SetExpISO(int argValue)
        {
            SetUntyped((int)McImageProperty.ExpISO, argValue);
        }

        public bool TryGetExpShutterSpeed(out float argValue)
        {
            return TryGet((int)McImageProperty.ExpShutterSpeed, out argValue);
        }

        public void SetExpShutterSpeed(float argValue)
        {
            SetUntyped((int)McImageProperty.ExpShutterSpeed, argValue);
        }

        public bool TryGetExpWhiteBalance(out int argValue)
        {
            return TryGet((int)McImageProperty.ExpWhiteBalance, out argValue);
        }

        public void SetExpWhiteBalance(int argValue)
        {
            SetUntyped((int)McImageProperty.ExpWhiteBalance, argValue);
        }

        /// <summary>
        /// FileSize is a long: SetUntyped(23, 1024) with an int literal boxes an int and this
        /// getter then returns false, while SetFileSize(1024) widens the literal first.
        /// </summary>
        public bool TryGetFileSize(out long argValue)
        {
            return TryGet((int)McImageProperty.FileSize, out argValue);
        }

        public void SetFileSize(long argValue)
        {
            SetUntyped((int)McImageProperty.FileSize, argValue);
        }

        /// <summary>
        /// Width and height are separate entries; either can be set without the other, and neither
        /// is checked to be positive.
        /// </summary>
        public bool TryGetImageWidth(out int argValue)
        {
            return TryGet((int)McImageProperty.ImageWidth, out argValue);
        }

        public void SetImageWidth(int argValue)
        {
            SetUntyped((int)McImageProperty.ImageWidth, argValue);
        }

        public bool TryGetImageHeight(out int argValue)
        {
            return TryGet((int)McImageProperty.ImageHeight, out argValue);
        }

        public void SetImageHeight(int argValue)
        {
            SetUntyped((int)McImageProperty.ImageHeight, argValue);
        }

        public bool TryGetExpMeteringMode(out int argValue)
        {
            return TryGet((int)McImageProperty.ExpMeteringMode, out argValue);
        }

        public void SetExpMeteringMode(int argValue)
        {
            SetUntyped((int)McImageProperty.ExpMeteringMode, argValue);
        }

        public bool TryGetMultiShotSequenceID(out string argValue)
        {
            return TryGet((int)McImageProperty.MultiShotSequenceID, out argValue);
        }

        public void SetMultiShotSequenceID(string argValue)
        {
            SetUntyped((int)McImageProperty.MultiShotSequenceID, argValue);
        }

        public bool TryGetMultiShotType(out McMultiShotType argValue)
        {
            return TryGet((int)McImageProperty.MultiShotType, out argValue);
        }

        /// <summary>
        /// Replaces any earlier value under this id, so a plain int stored there before is
        /// overwritten by the enum value.
        /// </summary>
        public void SetMultiShotType(McMultiShotType argValue)
        {
            SetUntyped((int)McImageProperty.MultiShotType, argValue);
        }

        /// <summary>
        /// Count and total are independent entries; nothing here keeps the count within the total
        /// or either above zero.
        /// </summary>
        public bool TryGetMultiShotCount(out int argValue)
        {
            return TryGet((int)McImageProperty.MultiShotCount, out argValue);
        }

        public void SetMultiShotCount(int argValue)
        {
            SetUntyped((int)McImageProperty.MultiShotCount, argValue);
        }

        public bool TryGetMultiShotTotal(out int argValue)
        {
            return TryGet((int)McImageProperty.MultiShotTotal, out argValue);
        }

        public void SetMultiShotTotal(int argValue)
        {
            SetUntyped((int)McImageProperty.MultiShotTotal, argValue);
        }

        /// <summary>
        /// Coordinates are kept as the strings they were given, with no parsing or format check.
        /// </summary>
        public bool TryGetGPSLongitude(out string argValue)
        {
            return TryGet((int)McImageProperty.GPSLongitude, out argValue);
        }

        public void SetGPSLongitude(string argValue)
        {
            SetUntyped((int)McImageProperty.GPSLongitude, argValue);
        }

        public bool TryGetGPSLatitude(out string argValue)
        {
            return TryGet((int)McImageProperty.GPSLatitude, out argValue);
        }

        public void SetGPSLatitude(string argValue)
        {
            SetUntyped((int)McImageProperty.GPSLatitude, argValue);
        }

        public bool TryGetGPSAltitude(out string argValue)
        {
            return TryGet((int)McImageProperty.GPSAltitude, out argValue);
        }

        public void SetGPSAltitude(string argValue)
        {
            SetUntyped((int)McImageProperty.GPSAltitude, argValue);
        }

        /// <summary>
        /// CantTell is the same value as CannotDetermine, 0, so a reader cannot tell which of the
        /// two names was stored.
        /// </summary>
        public bool TryGetAssistedReviewEyesState(out McAssistedReviewEyesState argValue)
        {
            return TryGet((int)McImageProperty.AssistedReviewEyesState, out argValue);
        }

        public void SetAssistedReviewEyesState(McAssistedReviewEyesState argValue)
        {
            SetUntyped((int)McImageProperty.AssistedReviewEyesState, argValue);
        }

        /// <summary>
        /// Eyes focus and eyes state are separate ids, 35 and 34, each with its own enum; setting
        /// one does not touch the other.
        /// </summary>
        public bool TryGetAssistedReviewEyesFocus(out McAssistedReviewEyesFocus argValue)
        {
            return TryGet((int)McImageProperty.AssistedReviewEyesFocus, out argValue);
        }

        public void SetAssistedReviewEyesFocus(McAssistedReviewEyesFocus argValue)
        {
            SetUntyped((int)McImageProperty.AssistedReviewEyesFocus, argValue);
        }

        /// <summary>
        /// Poor is 0 and BadExposure 1, so the default value this getter gives when nothing is set
        /// equals Poor; only the return value tells them apart.
        /// </summary>
        public bool TryGetAssistedReviewExposure(out McAssistedReviewExposure argValue)
        {
            return TryGet((int)McImageProperty.AssistedReviewExposure, out argValue);
        }

        public void SetAssistedReviewExposure(McAssistedReviewExposure argValue)
        {
            SetUntyped((int)McImageProperty.AssistedReviewExposure, argValue);
        }
    }

    /// <summary>
    /// Ids of the values of an <see cref="McImage"/>.
    /// </summary>
    public enum McImageProperty
    {
        /// <summary>
        /// Each member's number is its position, from 0 here to 36 at AssistedReviewExposure, and
        /// is the key used in the map, so adding or reordering members moves every later id and
        /// changes which property a stored number stands for.
        /// </summary>
        ExpAperture,
        CameraLens,
        CameraFirmware,
        CameraMake,
        CameraModel,
        CameraOwner,
        CameraSerial,
        CameraSoftware,
        SourceFilename,
        CameraDisplayName,
        ExpColorSpace,
        ExpDate,
        ExpDriveMode,
        ExpExposureCompensation,
        ExpExposureMode,
        ExpExposureProg,
        ExpFlashCompensation,
        ExpFlashMode,
        ExpFocalLength,
        ExpFormat,
        ExpISO,
        ExpShutterSpeed,
        ExpWhiteBalance,
        FileSize,
        ImageWidth,
        ImageHeight,
        ExpMeteringMode,
        MultiShotSequenceID,
        MultiShotType,
        MultiShotCount,
        MultiShotTotal,
        GPSLongitude,
        GPSLatitude,
        GPSAltitude,
        /// <summary>
        /// These last three ids, 34 to 36, hold values typed by the assisted review enums rather
        /// than ints.
        /// </summary>
        AssistedReviewEyesState,
        AssistedReviewEyesFocus,
        AssistedReviewExposure
    }
}
