/*
 * Computes a rotation-angle adjustment for an image variant by handing a shared AutoRotation
 * instance deep copies of the variant's image and variant settings. It also passes the native
 * image handle, the proxy path, and the first licensed color profile and film curve of the
 * variant's product. A lazily created default instance is exposed, and disposing it disposes the
 * wrapped rotator.
 */
using System;
using System.Linq;
using ALLATO.Common.ColorProfiles;
using ALLATO.Framework;
using ALLATO.Framework.DebugHelpers;
using GARTARO.MC2AIWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.AiCore
{
	public class AiAutoRotation : IDisposable
	{
		[NotNull]
		public static Lazy<AiAutoRotation> DefaultInstance { get { return s_defaultInstance; } }

		public bool CalculateRotationAdjustment(
			[NotNull]ICoreVariant argVariant, out float argAngle)
		{
			// argAngle stays 0 whenever the method returns false.
			argAngle = 0;

			using (new StopwatchTimerWithLog("Ai auto rotation timing: "))
			{
                var variantSettings = argVariant.Settings;

				var worked = false;
				var coreImage = argVariant.CoreImage;
				var handle = coreImage.Handle.Handle;

				var error = ImgCore.IC_Result.resError;

				// Pins the native handle for the duration of the call; if the add-ref fails, the
				// method reports failure without calling the rotator.
				handle.DangerousAddRef(ref worked);

				if (!worked)
				{
					return false;
				}

				try
				{
					var products = ALLATO.Common.EnvironmentCommon.Default.ColorProfileLibrary.GetProductFromID(argVariant.ProductId);
					// When no product matches the ID, the profile and film curve paths are passed
					// as null.
					var profile = products?.ColorProfilesRespectingLicense.FirstOrDefault();
					var filmCurve = products?.FilmCurves.FirstOrDefault();
					error = (ImgCore.IC_Result)m_autoRotator.CalculateAutoRotationAngleAdjustment(null != coreImage ? coreImage.Settings?.GetMcImageDeepCopy() : null, variantSettings.GetMcVariantDeepCopy(false), handle.DangerousGetHandle(), coreImage.ProxyPath, profile?.Path, filmCurve?.Path, out float angle);

					if (ImgCore.IC_Result.resOK != error)
					{
						Log.LogLineApplication("ai auto rotation failed: " + ImgCore.ImgCoreDll.ICS_ResultToString(error));
						return false;
					}

					argAngle = angle;
				}
				finally
				{
					// Balances the successful DangerousAddRef, including on the error return path.
					handle.DangerousRelease();
				}
			}

			return true;
		}

		[NotNull]
		private readonly AutoRotation m_autoRotator = new AutoRotation(ALLATO.Common.EnvironmentCommon.Default.ColorProfileLibrary.SRGBProfilePath);

        [NotNull]
		private static readonly Lazy<AiAutoRotation> s_defaultInstance = new Lazy<AiAutoRotation>(() => new AiAutoRotation());

		#region IDisposable Support

		private bool m_disposedValue;

		~AiAutoRotation()
		{
			Dispose(false);
		}


		protected virtual void Dispose(bool disposing)
		{
			// Repeated calls dispose the rotator only once.
			if (m_disposedValue)
			{
				return;
			}

			m_autoRotator.Dispose();

			m_disposedValue = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
