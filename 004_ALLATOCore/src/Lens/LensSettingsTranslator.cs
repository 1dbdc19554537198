/*
 * Builds native lens-setting structs from a variant. The plain settings are copied straight from
 * the variant's lens properties. The LCC form also carries the lens ID as an upper-case GUID
 * string and a lens type looked up in the lens database, which falls back to GenericLens when the
 * lens cannot be opened.
 */
using ImgCore;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Lens
{
	public static class LensSettingsTranslator
	{
		public static IC_LensSettingLCC ConvertToIcLensSettingLcc([NotNull] ICoreVariant argVariant)
		{

			// Without a native image handle, the failure is logged and a default struct is
			// returned.
			if (argVariant.CoreImage?.Handle?.Handle == null)
			{
				Framework.Log.LogLineAndDebugFail("ImageHandle was null, when ConvertToIcLensSettingLcc");
				return default;
			}

			// "D" formats the GUID as hyphen-separated hex, which is then upper-cased before the
			// lookup.
			var lensId = argVariant.LensId.ToString("D").ToUpperInvariant();
			var lensType = IC_LensType.GenericLens;
			// A null handle from LensDBOpenID is allowed here, because using skips Dispose for
			// null.
			using (var lensHandle = ImageCoreLensHandle.LensDBOpenID(lensId))
			{
				if (lensHandle == null)
				{
					Framework.Log.LogLineAndDebugFail($"Could not get lens handle for LensId: '{lensId}', when ConvertToIcLensSettingLcc");
					lensType = IC_LensType.GenericLens;
				}
				else
				{
					// Reading LensInformation triggers the lazy native query while the handle is
					// still open inside the using block.
					lensType = lensHandle.LensInformation.lensType;
				}
			}

			var lensSettings = ConvertToIcLensSetting(argVariant);
			return new IC_LensSettingLCC
			{
				lensID = lensId,
				lensType = lensType,
				lensSettings = lensSettings,
			};
		}

		public static IC_LensSetting ConvertToIcLensSetting([NotNull] ICoreVariant argVariant)
		{
			return new IC_LensSetting
			{
				aperture = argVariant.Aperture,
				focalLength = argVariant.FocalLength,
				shift = argVariant.Shift,
				shiftDirection = argVariant.ShiftDirection,
				shiftX = argVariant.LensShiftXY.X,
				shiftY = argVariant.LensShiftXY.Y,
				tilt = argVariant.Tilt,
				tiltDirection = argVariant.TiltDirection,
			};
		}
	}
}
