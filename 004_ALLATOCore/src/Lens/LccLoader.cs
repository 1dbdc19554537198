/*
 * Produces native LCC sidecar handles. The static LoadFullLCC opens an in-memory profile buffer
 * and upgrades old-format profiles through the image. LoadVariantLCC gets the handle from the
 * variant's file location info. When the variant's Lccid differs from the last one this loader
 * saw, it also writes the handle's bitmap hash into the variant's settings. The last-seen ID is
 * per-instance state guarded by a lock.
 */
using ImgCore;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Lens
{
	public class LccLoader
	{
		/// <summary>
		/// Guards m_lastLoadedId so that concurrent calls agree on whether the ID has changed.
		/// </summary>
		private readonly object m_loadLccLock = new object();
		private            McSideCarID m_lastLoadedId;

		/// <summary>
		/// A null hash from the native call and a null current hash both count as empty. The
		/// setting is written only when the values differ, which avoids a needless settings change.
		/// </summary>
		private static void SetLCCBitmapHash(ICoreVariant argV, SafeLCCSideCarHandle argLCCHandle)
		{
			ImgCoreDll.IC_GetLCCBitmapHash(argLCCHandle, out var newHash);

			if (newHash == null)
			{
				newHash = string.Empty;
			}

			var currentHash = argV.LensLccBitmapHash ?? string.Empty;
			if (newHash == currentHash)
			{
				return;
			}

			argV.Settings.SetValue("LensLccBitmapHash", newHash);
		}

		[NotNull]
		public static SafeLCCSideCarHandle LoadFullLCC(McLCCProfile argInMemLcc, ICoreImage argCoreImage)
		{
			// Stays Empty for a null or empty profile, so a handle object (never null) is always
			// returned.
			var lccHandle = SafeLCCSideCarHandle.Empty;

			if (argInMemLcc == null || argInMemLcc.Empty)
			{
				return lccHandle;
			}

			// Special handling for old LCC profiles that needs conversion to our new lens model
			var openResult = ImgCoreDll.IC_OpenLCCBuffer(argInMemLcc.rawData, IC_LccOpenFlags.Silent, out lccHandle);

			switch (openResult)
			{
				case IC_Result.resOK:
				// Item-not-found is treated like success and returns the opened handle unchanged.
				case IC_Result.resItemNotFound:
					return lccHandle;
				case IC_Result.resFileNeedsUpgrade:
				{
					// Upgrades the opened handle in place through the image. If the upgrade fails,
					// the error is logged and an Empty handle is returned instead.
					var upgradeResult = argCoreImage.IC_UpgradeLCC(lccHandle, "");
					if (upgradeResult != IC_Result.resOK)
					{
						var msg = "Failed upgrade LCC profile " + openResult;
						Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Lcc, msg);
						return SafeLCCSideCarHandle.Empty;
					}

					return lccHandle;
				}
				default:
				{
					var msg = "Failed load LCC profile " + openResult;
					Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Lcc, msg);
					return SafeLCCSideCarHandle.Empty;
				}
			}
		}

		public SafeLCCSideCarHandle LoadVariantLCC(ICoreVariant argVariant)
		{
			var yaLccID = argVariant?.Lccid;
			// Any null along the chain falls back to an Empty handle.
			var rawFileGUID = argVariant?.CoreImage?.FileLocationInfo?.GetLccHandle(argVariant) ?? SafeLCCSideCarHandle.Empty;

			SafeLCCSideCarHandle returnValue;
			bool hasChanged;
			lock (m_loadLccLock)
			{
				returnValue = rawFileGUID;
				// Static Equals handles null on either side, and only the ID comparison and update
				// happen under the lock.
				hasChanged = !Equals(m_lastLoadedId, yaLccID);
				if (hasChanged)
				{
					m_lastLoadedId = yaLccID;
				}
			}

			if (hasChanged && argVariant != null)
			{
				// The hash update runs outside the lock, and only when the ID changed since the
				// previous call.
				SetLCCBitmapHash(argVariant, returnValue);
			}

			return returnValue;
		}
	}
}
