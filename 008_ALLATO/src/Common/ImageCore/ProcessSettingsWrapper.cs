using System.Drawing;
using ImgCore;
using ALLATO.Framework;

namespace ALLATO.Common.ImageCore
{
    public class ProcessSettingsWrapper : Disposable
    {
        private IC_ProcessSettings mProcessSettings;

        public ProcessSettingsWrapper(IC_ProcessSettings settings)
        {
            mProcessSettings = settings;
        }

        /// <summary>
        /// OverrideSettings allows you to override the existing settings in this wrapper
        /// which is needed if the order of functions you call in Image Core require
        /// locking and unlocking of the structure. You will receive the current settings
        /// structure and you must return an overridden object.
        /// For example, some functions need to know keystone values to calculate crop and
        /// these functions require that you lock the structure to an object and call these
        /// functions in a certain order to avoid Access Violations. In such a case you
        /// might call OverrideSettings before calling the process of such a function.
        /// </summary>
        /// <param name="overrideFunction"></param>
        public void OverrideSettings(System.Func<IC_ProcessSettings, IC_ProcessSettings> overrideFunction)
        {
            mProcessSettings = overrideFunction(mProcessSettings);
        }

        public IC_Result IC_KeystoneParallelize1(double[] px, double[] py, out float keystoneX, out float keystoneY)
        {
            // The native call works on this local copy passed by ref. Only the keystone tilts are
            // read back, and the local is never stored into mProcessSettings.
            IC_ProcessSettings settings = mProcessSettings;
            IC_Result result = ImgCoreDll.IC_KeystoneParallelize1(ref settings, px, py);
            keystoneX = settings.geometryKeystone.tiltX;
            keystoneY = settings.geometryKeystone.tiltY;
            // Keeps this wrapper reachable until the native call has returned, so it cannot be
            // collected or finalized while the call still uses its settings.
            KeepAlive();
            return result;
        }

        public IC_Result IC_KeystoneParallelize2(double[] px, double[] py, out float keystoneX, out float keystoneY)
        {
            // As in IC_KeystoneParallelize1, the stored settings are not replaced by the local the
            // native call updated.
            IC_ProcessSettings settings = mProcessSettings;
            IC_Result result = ImgCoreDll.IC_KeystoneParallelize2(ref settings, px, py);
            keystoneX = settings.geometryKeystone.tiltX;
            keystoneY = settings.geometryKeystone.tiltY;
            KeepAlive();
            return result;
        }

        public CropRectangle MoveCrop(CropRectangle exsistingCrop, System.Drawing.PointF displacement, ref IC_POINTF trackMove)
        {
            // Passed by ref, so MoveCrop may change the stored settings as well as trackMove.
            CropRectangle result = ImageCore.MoveCrop(ref mProcessSettings, exsistingCrop, displacement, ref trackMove);
            KeepAlive();
            return result;
        }

        public CropRectangle LimitCropSize(CropRectangle desiredCrop, IC_AnchorPoint anchor, IC_ResizeCropType limit)
        {
            // Passed by ref, so LimitCropSize may change the stored settings.
            CropRectangle result = ImageCore.LimitCropSize(ref mProcessSettings, desiredCrop, anchor, limit);
            KeepAlive();
            return result;
        }

        public System.Drawing.SizeF GetCanvasSize()
        {
            SizeF result = ImageCore.GetCanvasSize(ref mProcessSettings);
            KeepAlive();
            return result;
        }

        public System.Drawing.PointF Canvas2Raw(System.Drawing.PointF pCanvas)
        {
            PointF result = ImageCore.Canvas2Raw(ref mProcessSettings, pCanvas);
            KeepAlive();
            return result;
        }

        public System.Drawing.PointF Raw2Canvas(System.Drawing.PointF pRaw)
        {
            PointF result = ImageCore.Raw2Canvas(ref mProcessSettings, pRaw);
            KeepAlive();
            return result;
        }

        public IC_Result ProcessToFile(ImageCoreProcessor processor, IC_FileDestination fileDestination)
        {
            // Passes the settings without ref, so ProcessToFile cannot replace the stored
            // settings.
            IC_Result result = processor.ProcessToFile(mProcessSettings, fileDestination);
            KeepAlive();
            return result;
        }

        public IC_Result IC_GetICCProfileAsBytes(out System.IntPtr byteArray, out int size)
        {
            // Only profile1 of the color profile list is exported. The bytes come back as a
            // pointer and size.
            IC_Result result = ImageCore.IC_GetICCProfileAsBytes(mProcessSettings.colorProfileList.profile1.Value, mProcessSettings.colorCorrectionList, out byteArray, out size);
            KeepAlive();
            return result;
        }

        /// <summary>
        /// Every public call ends here, after its last use of mProcessSettings.
        /// </summary>
        private void KeepAlive()
        {
            System.GC.KeepAlive(this);
        }

        protected override void ReleaseUnmanagedResources()
        {
            base.ReleaseUnmanagedResources();
        }
    }
}
