/*
 * Wraps a native lens handle from the ImgCoreDll lens database and offers four ways to get one: by
 * lens ID, by an image's default lens, by matching an image against lens settings, or by walking
 * the whole database. Each factory makes a new wrapper that owns its LensHandle and releases it in
 * Dispose, so callers must dispose what they receive. Lens information is read from the handle
 * only when first asked for. BuildModel uses the same handle to compute correction curves for an
 * image. Lens settings can come from an IPropertySet, where missing values become NaN.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using ALLATO.Core;
using ImgCore;
using ImgCore.Support;
using ALLATO.Framework;
using static ALLATO.Framework.Log;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Common.ImageCore
{
    [Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public class ImageCoreLensHandle : IDisposable
    {
        private readonly LensHandle mLensHandle;
        /// <summary>
        /// Filled on first read of LensInformation. PublicationOnly lets concurrent first readers
        /// each call IC_LensInfo, but only one result is kept.
        /// </summary>
        private readonly Lazy<IC_LensInformation> mLensInformation;

        public IC_LensInformation LensInformation => mLensInformation.Value;

        private ImageCoreLensHandle(LensHandle handle)
        {
            mLensHandle = handle;
            mLensInformation = new Lazy<IC_LensInformation>(() =>
            {
                IC_LensInformation lensInformation;
                var result = ImgCoreDll.IC_LensInfo(mLensHandle, out lensInformation);
                // A failed IC_LensInfo is logged, not thrown, and whatever the out parameter holds
                // is still cached and returned.
                if(result != IC_Result.resOK)
                    Log.LogLineAndDebugFail(TraceLevel.Error, TraceTag.ImageCore, "ImageCoreLensHandle: Failed getting IC_LensInfo: " + result);
                return lensInformation;
            }, LazyThreadSafetyMode.PublicationOnly);
        }

        public static ImageCoreLensHandle LensDBOpenID(string lensId)
        {
            LensHandle lensHandle;
            var retVal = ImgCoreDll.IC_LensDBOpenID(lensId, out lensHandle);
            // On failure the error is logged and null is returned, so callers must check for null.
            if (retVal == IC_Result.resOK)
                return new ImageCoreLensHandle(lensHandle);
            Log.LogLineAndDebugFail(TraceLevel.Error, TraceTag.ImageCore, "ImageCoreLensHandle: Failed LensDBOpenID for ID " + lensId + " on image " + retVal);
            return null;
        }

        public static ImageCoreLensHandle LensDBOpenDefault(ImageCoreImage image)
        {
            var imgHandle = image.SafeGetChild(i => i.Handle);
            if (imgHandle != null)
            {
                LensHandle lensHandle;
                var retVal = ImgCoreDll.IC_LensDBOpenDefault(imgHandle, out lensHandle);
                // A lens missing from the database is an expected outcome and returns null without
                // logging. Any other status, or a null image handle, falls through to the logged
                // error below.
                if (retVal == IC_Result.resItemNotFound)
                    return null;
                if (retVal == IC_Result.resOK)
                    return new ImageCoreLensHandle(lensHandle);
            }
            Log.LogLineAndDebugFail(TraceLevel.Error, TraceTag.ImageCore, "ImageCoreLensHandle: Failed LensDBOpenDefault on image");
            return null;
        }

        public static ImageCoreLensHandle[] LensDBOpenMatch(ImageCoreImage image, IPropertySet lensSettingsPropertySet) {
            var imgHandle = image.SafeGetChild(i => i.Handle);
            if (imgHandle != null) {

                var setting = LensSettingsFromPropertySet(lensSettingsPropertySet);
                try {
                    LensHandle[] arrayOfLensHandle;
                    // The settings go in by ref and the native call fills an array of handles.
                    // Each handle is wrapped below, and the caller becomes responsible for
                    // disposing every wrapper.
                    var retVal = ImgCoreDll.IC_LensDBOpenMatch(imgHandle, ref setting, 10 /* Limit to 10 for now to avoid runaway array */, out arrayOfLensHandle);
                    if (retVal == IC_Result.resOK) {
                        return arrayOfLensHandle.Select(h => new ImageCoreLensHandle(h)).ToArray();
                    }
                } catch (ObjectDisposedException e) {
                    Log.LogLineAndDebugFail("Exception in IC_LensDBOpenMatch, what was disposed? Why? Details: {0}", e);
                }
            }
            // Every failure path ends here with an empty array rather than null, so callers can
            // iterate without a null check.
            return new ImageCoreLensHandle[0];
        }

        public static ImageCoreLensHandle[] AllLensesInDatabase
        {
            get
            {
                var lensHandle = LensHandle.NullHandle;
                LensHandle nextLensHandle;
                var lensHandles = new System.Collections.Generic.List<ImageCoreLensHandle>();
                // Each IC_LensDBOpenNext call takes the previous handle, starting from NullHandle,
                // and returns the next lens. The walk ends when the returned handle is invalid.
                while (true)
                {
                    var retVal = ImgCoreDll.IC_LensDBOpenNext(lensHandle, out nextLensHandle);
                    // A failing status is only logged. The loop still decides by handle validity
                    // alone.
                    if(retVal != IC_Result.resOK)
                        Log.LogLineAndDebugFail(TraceLevel.Error, TraceTag.ImageCore, "IC_LensDBOpenNext: Failed " + retVal);
                    if (nextLensHandle.IsInvalid)
                        break;
                    lensHandle = nextLensHandle;
                    var ich = new ImageCoreLensHandle(lensHandle);
                    // Each collected wrapper owns its handle and must be disposed by the caller.
                    lensHandles.Add(ich);
                }
                return lensHandles.ToArray();
            }
        }

        public static IC_LensInformation[] AllLensInformationInDatabase
        {
            get
            {
                var allLensHandles = ImageCoreLensHandle.AllLensesInDatabase;
                // ToArray forces every LensInformation to be read before the handles are disposed
                // below. A deferred Select would only query them after disposal.
                var allLensInfo = allLensHandles.Select(l => l.LensInformation).ToArray();
                foreach(var h in allLensHandles)
                    h.Dispose();
                return allLensInfo;
            }
        }

        public IC_LensCurves BuildModel(ImageCoreImage image, ref IC_SensorGeometry sensorGeometry, SafeLCCSideCarHandle lccRef, IPropertySet propertySet)
        {
            return BuildModel(image, ref sensorGeometry, lccRef, LensSettingsFromPropertySet(propertySet));
        }

        public IC_LensCurves BuildModel(ImageCoreImage image, ref IC_SensorGeometry sensorGeometry, SafeLCCSideCarHandle lccRef, IC_LensSetting lensSetting)
        {
            IC_LensCurves lensCurves;
            var retVal = ImgCoreDll.IC_LensBuildModel2(mLensHandle, image.Handle, ref sensorGeometry, lccRef, ref lensSetting, out lensCurves);
            // A failed build is logged only when IC_LensCanCorrectImage reports the image as
            // correctable, so failures on other images are silent. The curves are returned either
            // way.
            if(retVal != IC_Result.resOK && ImgCoreDll.IC_LensCanCorrectImage(image.Handle) == IC_Result.resOK)
                Log.LogLineAndDebugFail(TraceLevel.Error, TraceTag.ImageCore, "ImageCoreLensHandle: Failed BuildModel on image " + retVal);
            return lensCurves;
        }

        private static IC_LensSetting LensSettingsFromPropertySet(IPropertySet properties)
        {
            // A missing shift point yields ImmutablePoint.Empty, and each missing scalar becomes
            // NaN. For example, a set holding only Aperture 2.8 gives aperture 2.8 and NaN for
            // focal length, shift, shift direction, tilt and tilt direction.
            var shift = GetImmutablePoint(properties, "LensShiftXY");
            return new IC_LensSetting
            {
                aperture = GetValueOrNaN(properties, "Aperture"),
                focalLength = GetValueOrNaN(properties, "FocalLength"),
                shift = GetValueOrNaN(properties, "Shift"),
                shiftDirection = GetValueOrNaN(properties, "ShiftDirection"),
                tilt = GetValueOrNaN(properties, "Tilt"),
                tiltDirection = GetValueOrNaN(properties, "TiltDirection"),
                shiftX = shift.X,
                shiftY = shift.Y
            };
        }

        private static ImmutablePoint GetImmutablePoint(IPropertySet properties, string propertyName)
        {
            return properties.Contains(propertyName)
                ? properties.GetValue<ImmutablePoint>(propertyName)
                : ImmutablePoint.Empty;
        }

        private static float GetValueOrNaN(IPropertySet properties, string propertyName)
        {
            return properties.Contains(propertyName)
                ? properties.GetValue<float>(propertyName)
                : float.NaN;
        }

        public void Dispose()
        {
            mLensHandle.Dispose();
        }
    }
}
