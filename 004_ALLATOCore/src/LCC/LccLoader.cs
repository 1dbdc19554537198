using ALLATO.Core;

using ALLATO.Framework;
using ModelCore = GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.LCC
{
    /// <summary>
    /// Remembers the LCC id it last loaded per instance, so the bitmap hash is only rewritten when
    /// the id changes.
    /// </summary>
    public class LccLoader
    {
        /// <summary>
        /// Guards m_lastLoadedId only.
        /// </summary>
        private readonly object m_loadLccLock = new object();
        private ModelCore.McSideCarID m_lastLoadedId;

        /// <summary>
        /// A null hash counts as empty. The setting is written only when the value actually
        /// differs.
        /// </summary>
        private static void SetLCCBitmapHash(ICoreVariant argV, ImgCore.SafeLCCSideCarHandle argLCCHandle)
        {
            string lccBitmapHash;
            ImgCore.ImgCoreDll.IC_GetLCCBitmapHash(argLCCHandle, out lccBitmapHash);

            if (null == lccBitmapHash)
            {
                lccBitmapHash = string.Empty;
            }

            var oldValue = argV.LensLccBitmapHash ?? string.Empty;

            if (lccBitmapHash != oldValue)
            {
                argV.Settings.SetValue("LensLccBitmapHash", lccBitmapHash);
            }
        }

        /// <summary>
        /// Safely creates an empty LCC handle if then LCC couldn't be loaded, as the C1Variant and C1Image LCC loading
        /// methods do. (Something that doesn't happen in the ICC based methods because not having them simply means that
        /// no profile is selected and ICC is disabled.)
        /// This is because LCC is assumed active by default in the Core, so for every variant the LCC profile must be 
        /// available, otherwise it (inevitably and unilaterally) leads into a crash.
        /// </summary>
        [ResharperAnnotations.NotNull]
        public static ImgCore.SafeLCCSideCarHandle LoadFullLCC(ModelCore.McLCCProfile argInMemLcc, ICoreImage argCoreImage)
        {
            // Never returns null. Every failure path returns the empty handle instead.
            var hLCC = ImgCore.SafeLCCSideCarHandle.Empty;
            if (argInMemLcc == null)
                return hLCC;
            if (argInMemLcc.Empty)
                return hLCC;

            var ret = ImgCore.ImgCoreDll.IC_OpenLCCBuffer(argInMemLcc.rawData, 0, out hLCC);
            switch (ret)
            {
                case ImgCore.IC_Result.resOK:
                // An orphaned profile still counts as loaded and its handle is returned.
                case ImgCore.IC_Result.kIC_LCC_FileIsOrphaned:
                {
                    return hLCC;
                }
                case ImgCore.IC_Result.resFileNeedsUpgrade:
                {
                    // Upgrades the profile in place on the same handle. A failed upgrade returns
                    // the empty handle.
                    if (argCoreImage.IC_UpgradeLCC(hLCC, "") != ImgCore.IC_Result.resOK)
                        {
                            var msg = "Failed upgrade LCC profile " + ret;
                            Log.LogLine(Log.TraceLevel.Verbose, Log.TraceTag.CoreError, msg);
                            return ImgCore.SafeLCCSideCarHandle.Empty;
                        }

                    return hLCC;
                }
            }
            
            // Any other result is logged and returns the empty handle.
            var msg2 = "Failed load LCC profile " + ret;
            Log.LogLine(Log.TraceLevel.Verbose, Log.TraceTag.CoreError, msg2);
            return ImgCore.SafeLCCSideCarHandle.Empty;
        }

        public ImgCore.SafeLCCSideCarHandle LoadVariantLCC(ICoreVariant argVariant)
        {
            // A null variant gives a null id and the empty handle.
            var currentLccId = argVariant?.Lccid;
            var lccHandle = argVariant?.CoreImage?.FileLocationInfo?.GetLccHandle(argVariant) ?? ImgCore.SafeLCCSideCarHandle.Empty;

            bool changed;
            lock (m_loadLccLock)
            {
                // The static Equals copes with null ids. Only the comparison is locked; the hash
                // write happens outside the lock.
                changed = !Equals(m_lastLoadedId, currentLccId);
                if (changed)
                {
                    m_lastLoadedId = currentLccId;
                }
            }

            if (changed && argVariant != null)
            {
                SetLCCBitmapHash(argVariant, lccHandle);
            }

            return lccHandle;
        }
    }

}
