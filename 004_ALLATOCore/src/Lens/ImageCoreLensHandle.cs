/*
 * Wraps a native lens-database handle from ImgCoreDll and is created only through its static
 * factories. These open a lens by ID, open the default lens for an image, open the lenses matching
 * a variant's lens settings, or walk the whole database. Lens information is read lazily from the
 * handle on first access, and BuildModel asks the native library for lens curves for an image
 * using sensor geometry and lens settings. Each instance owns its native handle, and whoever
 * receives an instance must dispose it. AllLensInformationInDatabase does this for the handles it
 * opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ImgCore;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework.Validation;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Lens
{
	[Obfuscation(Feature = "+ctrl flow;+rename", Exclude = false, ApplyToMembers = true)]
	public class ImageCoreLensHandle : IDisposable
	{
		/// <summary>
		/// The native handle owned by this instance and released in Dispose.
		/// </summary>
		private readonly LensHandle mLensHandle;
		private readonly Lazy<IC_LensInformation> mLensInformation;

		public IC_LensInformation LensInformation { get { return mLensInformation.Value; } }

		private ImageCoreLensHandle(LensHandle handle)
		{
			mLensHandle = handle;
			// PublicationOnly lets concurrent first reads each call IC_LensInfo, and only one
			// result is kept. On failure the error is logged, but the info returned by the call is
			// still cached and returned.
			mLensInformation = new Lazy<IC_LensInformation>(
																										() =>
																										{
																											var result = ImgCoreDll.IC_LensInfo(mLensHandle, out var info);
																											if (result != IC_Result.resOK)
																											{
																												Framework.Log.LogLineAndDebugFail(
																												                                  Framework.Log.TraceLevel.Error,
																												                                  Framework.Log.TraceTag.LensData,
																												                                  "ImageCoreLensHandle: Failed getting IC_LensInfo: " + result);
																											}
																											return info;
																										},
																										LazyThreadSafetyMode.PublicationOnly);
		}

		/// <summary>
		/// A result of 0 means success. On any other result the failure is logged and null is
		/// returned, so callers must check for null before use.
		/// </summary>
		public static ImageCoreLensHandle LensDBOpenID(string lensId)
		{
			var result = ImgCoreDll.IC_LensDBOpenID(lensId, out var outHandle);
			if (result == 0)
			{
				return new ImageCoreLensHandle(outHandle);
			}
			Framework.Log.LogLineAndDebugFail(
				                                  Framework.Log.TraceLevel.Error,
				                                  Framework.Log.TraceTag.LensData,
				                                  "ImageCoreLensHandle: Failed LensDBOpenID for ID " + lensId + " on image " + result);
			return null;
		}

		[CanBeNull]
		public static ImageCoreLensHandle LensDBOpenDefault(IImageCoreImage image, out IC_LensSetting argLensSetting)
		{
			// Reads the image's native handle. A null image leads to the logged failure path
			// below.
			var handle = ALLATO.Common.NullHelper.SafeGetChild(image, (i) => i.Handle);
			if (handle != null)
			{
				var result = ImgCoreDll.IC_LensDBOpenDefault2(
					                                              handle,
					                                              out var outHandle,
					                                              out argLensSetting);
				// A missing default lens is expected, so it returns null without logging. The out
				// setting is left as the native call set it.
				if (result == IC_Result.resItemNotFound)
				{
					//this is not an error case
					return null;
				}
				if (result == 0)
				{
					return new ImageCoreLensHandle(outHandle);
				}
			}

			Framework.Log.LogLineAndDebugFail(
				                                  Framework.Log.TraceLevel.Error,
				                                  Framework.Log.TraceTag.LensData,
				                                  "ImageCoreLensHandle: Failed LensDBOpenDefault on image");
			// Every failure path resets the out setting to its default so the caller never sees a
			// partial value.
			argLensSetting = default(IC_LensSetting);
			return null;
		}

		public static ImageCoreLensHandle[] LensDBOpenMatch(IVariant argVariant)
		{
			// Reaches the native handle through two handle levels. A null anywhere along the chain
			// leaves handle null and yields an empty array.
			var handle = argVariant?.CoreImage?.Handle is { } coreImage ? ALLATO.Common.NullHelper.SafeGetChild(coreImage, (i) => i.Handle) : null;
			if (handle != null)
			{
				// Built from the variant's properties. Any property the variant lacks becomes NaN.
				var lensSetting = LensSettingsFromPropertySet(argVariant);
				try
				{
					if (ImgCoreDll.IC_LensDBOpenMatch(
					                      handle,
					                      ref lensSetting,
					                      10,
					                      out var result) == IC_Result.resOK)
					{
						// Each matched native handle is wrapped separately, and the caller must
						// dispose every element.
						return result.Select(h => new ImageCoreLensHandle(h)).ToArray();
					}
				}
				catch (ObjectDisposedException e)
				{
					Framework.Log.LogLineAndDebugFail($"Exception in IC_LensDBOpenMatch, what was disposed? Why? Details: {e}");
				}
			}
			// Returns an empty array, never null, when there is no handle, the native call fails,
			// or an exception was caught.
			return new ImageCoreLensHandle[0];
		}

		public static ImageCoreLensHandle[] AllLensesInDatabase
		{
			get
			{
				// Enumeration starts from the null handle, and each call returns the lens after
				// current. The loop stops only when the returned handle is invalid, so a logged
				// failure that still returns a valid handle continues the walk.
				var current = LensHandle.NullHandle;
				var nextLensHandle = new List<ImageCoreLensHandle>();
				while (true)
				{
					var result = ImgCoreDll.IC_LensDBOpenNext(current, out var nextHandle);
					if (result != IC_Result.resOK)
					{
						Framework.Log.LogLineAndDebugFail(
						                                  Framework.Log.TraceLevel.Error,
						                                  Framework.Log.TraceTag.LensData,
						                                  "IC_LensDBOpenNext: Failed " + result);
					}
					if (nextHandle.IsInvalid)
					{
						break;
					}
					current = nextHandle;
					var h = new ImageCoreLensHandle(current);
					nextLensHandle.Add(h);
				}
				return nextLensHandle.ToArray();
			}
		}

		public static IC_LensInformation[] AllLensInformationInDatabase
		{
			get
			{
				var allLenses = AllLensesInDatabase;
				// ToArray forces every lazy LensInformation read while the handles are still open.
				// Disposing first would leave the lazy reads with closed handles.
				var result = allLenses.Select(l => l.LensInformation).ToArray();
				foreach (var h in allLenses)
				{
					h.Dispose();
				}
				return result;
			}
		}

		public IC_LensCurves BuildModel(
			ICoreImage argImage,
			SafeLCCSideCarHandle lccRef,
			IPropertySet propertySet)
		{
			// Converts the property set to native lens settings, with missing values as NaN, and
			// delegates to the overload below.
			return BuildModel(argImage, lccRef, LensSettingsFromPropertySet(propertySet));
		}

		public IC_LensCurves BuildModel(
			ICoreImage argImage,
			SafeLCCSideCarHandle lccRef,
			IC_LensSetting lensSetting)
		{
			var iCoreImage = argImage;
			(iCoreImage as Image)?.UpdateImageDimensionsAndPixelSizeWithInfoFromRawFileIfNeeded();

			var size = argImage.ImageDimensions;
			var sizeDouble = argImage.PixelSize;
			// Pixel dimensions are cast to uint and combined with the physical pixel size from
			// PixelSize.
			var lensSetup = new IC_SensorGeometry
			{
				rawHeight = (uint) size.Height,
				rawWidth = (uint) size.Width,
				rawPixelHeight = sizeDouble.Height,
				rawPixelWidth = sizeDouble.Width
			};
			var result = default(IC_LensCurves);
			var handle = argImage?.Handle?.Handle;
			// Without a native image handle, default (empty) lens curves are returned and the
			// native call is skipped.
			if (handle == null)
			{
				return result;
			}
			var res = ImgCoreDll.IC_LensBuildModel2(
				                                                mLensHandle,
				                                                handle,
				                                                ref lensSetup,
				                                                lccRef,
				                                                ref lensSetting,
				                                               out result);
			if (res != IC_Result.resOK)
			{
				// A build failure is logged only when the library reports that it can correct this
				// image. Otherwise the failure is treated as expected. Either way, whatever curves
				// the call produced are returned.
				if (ImgCoreDll.IC_LensCanCorrectImage(handle) == IC_Result.resOK)
				{
					//IC_LensCanCorrectImage was ok, but calling IC_LensBuildModel2 failed <=> real error case
					Framework.Log.LogLineAndDebugFail(
					                                  Framework.Log.TraceLevel.Error,
					                                  Framework.Log.TraceTag.LensData,
					                                  "ImageCoreLensHandle: Failed BuildModel on image " + res);
				}
			}

			return result;
		}

		private static IC_LensSetting LensSettingsFromPropertySet(IReadOnlyPropertySet properties)
		{
			// A missing LensShiftXY property falls back to the default point value.
			var shiftPoint = GetImmutablePoint(properties, "LensShiftXY");
			return new IC_LensSetting
			{
				aperture = GetValueReadOnlyOrNaN(properties, "Aperture"),
				focalLength = GetValueReadOnlyOrNaN(properties, "FocalLength"),
				shift = GetValueReadOnlyOrNaN(properties, "Shift"),
				shiftDirection = GetValueReadOnlyOrNaN(properties, "ShiftDirection"),
				tilt = GetValueReadOnlyOrNaN(properties, "Tilt"),
				tiltDirection = GetValueReadOnlyOrNaN(properties, "TiltDirection"),
				shiftX = shiftPoint.X,
				shiftY = shiftPoint.Y,
			};
		}

		private static float GetValueReadOnlyOrNaN(IReadOnlyPropertySet properties, string propertyName)
		{
			// Contains is checked first, so an absent key yields NaN instead of a GetValue call.
			return properties.Contains(propertyName)
				? properties.GetValue<float>(propertyName)
				: float.NaN;
		}

		private static GARTARO.ModelCoreWrapper.ImmutablePoint GetImmutablePoint(IReadOnlyPropertySet properties, string propertyName)
		{
			return properties.Contains(propertyName)
				? properties.GetValue<GARTARO.ModelCoreWrapper.ImmutablePoint>(propertyName)
				: default(GARTARO.ModelCoreWrapper.ImmutablePoint);
		}

		public void Dispose()
		{
			// Releases the native handle. Information already cached by the lazy value remains
			// readable.
			mLensHandle.Dispose();
		}
	}
}
