/*
 * Applies LCC profiles to variants and checks whether a profile suits an image. Profiles are
 * applied either as undoable actions, run through the variant's UndoManager when there is one, or
 * directly by writing "LCCSideCarInMemory" to a property layer and refilling lens curves.
 * Compatibility is decided by loading the profile through LccLoader.LoadFullLCC and asking the
 * image whether it accepts the handle. GetNextAvailableName picks an LCC name not yet used beside
 * the image on disk or inside its package.
 */
using System;
using System.IO;
using ImgCore;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.Package;
using ALLATO.Framework;
using ALLATO.Framework.Validation;
using ALLATO.ImageCoreWrapper.ImageCore;
using GARTARO.ModelCoreWrapper;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Lens
{
	public class LccManager
	{
		public static void ApplyLCCToVariant(
			ICoreVariant argVariant,
			IPropertySet argDestinationLayer,
			McLCCProfile argSideCar,
			bool argAlsoEnableLensColorCastProperty,
			bool argIsSourceFile)
		{
			var action = new SetLccAction(
				                                  argSideCar,
				                                  argVariant,
				                                  argDestinationLayer,
				                                  argAlsoEnableLensColorCastProperty,
				                                  argIsSourceFile);
			// With an UndoManager the action is recorded and can be undone. Without one it is
			// simply performed.
			if (argVariant.UndoManager != null)
			{
				argVariant.UndoManager.Do(action);
			}
			else
			{
				action.Do();
			}
		}

		public static void ApplyLCCToVariantNonUndoable(
			ICoreVariant argVariant,
			IPropertySet argDestinationLayer,
			McLCCProfile argSideCar)
		{
			var image = argVariant?.CoreImage;
			if (image == null)
			{
				// A variant without a core image is left untouched, and no error is raised.
				return;
			}

			// Validation applies only to a non-empty profile. A null or empty profile is still
			// written to the layer below.
			if (argSideCar != null && !argSideCar.Empty)
			{
				if (!image.IsLensCastCalibrationPossible)
				{
					throw new InvalidOperationException("Lens Cast Calibration is not possible");
				}
				if (!IsProfileCompatible(image, argSideCar))
				{
					throw new InvalidOperationException("Lens Cast Calibration profile is not compatible with target argImage");
				}
			}

			// Any exception from writing the layer or refilling curves is swallowed, so the caller
			// gets no failure signal.
			try
			{
				argDestinationLayer.SetValue("LCCSideCarInMemory", argSideCar);
				argVariant.FillLensCurves(false, argDestinationLayer, false);
			}
			catch
			{
			}
		}

		/// <returns><c>true</c> if we applied the LCC from source image, <c>false</c> if we did not</returns>
		public static bool ApplyLccidProfileFromImage(
			IVariant argSourceVariant,
			IVariant argDestinationVariant,
			bool argDefaultLCCApplyLightFalloffEnabled,
			float argDefaultLCCApplyLightFalloffValue)
		{
			var sourceSidecar = argSourceVariant?.LCCSideCar;
			// A null or incompatible source profile returns false without changing anything.
			if (!IsProfileCompatible(argDestinationVariant?.Image, sourceSidecar))
			{
				return false;
			}
			var action = new SetLccActionFromImage(sourceSidecar, argDestinationVariant, argSourceVariant, true, false, argDefaultLCCApplyLightFalloffEnabled, argDefaultLCCApplyLightFalloffValue);
			// The action is recorded on the source variant's UndoManager, not the destination's.
			if (argSourceVariant?.UndoManager != null)
			{
				argSourceVariant.UndoManager.Do(action);
			}
			else
			{
				action.Do();
			}

			return true;
		}

		public static void ApplyLccidProfileFromImageToStyleLayer(
			ICoreVariant argVariant,
			IPropertySet argStyleLayer,
			McLCCProfile argSideCar)
		{
			if (argSideCar == null || (argSideCar.Empty))
			{
				// A null or empty profile removes the value from the style layer instead of
				// storing it.
				argStyleLayer.UnsetValue("LCCSideCarInMemory");
				return;
			}

			if (!argVariant.CoreImage.IsLensCastCalibrationPossible)
			{
				throw new InvalidOperationException("Lens Cast Calibration is not possible");
			}
			if (!IsProfileCompatible(argVariant.CoreImage, argSideCar))
			{
				throw new InvalidOperationException("Lens Cast Calibration profile is not compatible with target argImage");
			}

			argStyleLayer.SetValue("LCCSideCarInMemory", argSideCar);
		}

		public static bool IsFileProfileCompatible(ICoreImage argImage, SafeLCCSideCarHandle argHandle)
		{
			// Requires both that the image supports calibration and that it accepts this
			// particular handle.
			return argImage.IsLensCastCalibrationPossible && argImage.IsCompatibleLCC(argHandle);
		}

		public static bool IsProfileCompatible(ICoreImage argImage, McLCCProfile argData)
		{
			if (argImage == null)
			{
				return false;
			}

			if (!argImage.IsLensCastCalibrationPossible)
			{
				return false;
			}

			if (argData == null || (argData.Empty))
			{
				return false;
			}

			// Loads the profile on every call. An open or upgrade failure gives an invalid handle
			// and returns false.
			var lccHandle = LccLoader.LoadFullLCC(argData, argImage);
			if (lccHandle.IsInvalid)
			{
				return false;
			}

			return IsFileProfileCompatible(argImage, lccHandle);
		}

		/// <summary>
		/// Calculates the next name for argVariant, provided that we want to put a lcc next to it.
		/// </summary>
		/// <returns>A name not used by an lcc file next to argVariant</returns>
		public static string GetNextAvailableName([NotNull] IVariant argVariant, string argLccname)
		{
			if (argLccname == null)
			{
				argLccname = argVariant.Image.DisplayName;
			}
			var counter = 1;
			var baseName = argLccname;
			// Without a directory for the settings file, the name is returned without any
			// collision check.
			var dir = Path.GetDirectoryName(argVariant.Image.FileLocationInfo.SettingsFile);
			if (dir == null)
			{
				return argLccname;
			}
			if (!argVariant.Image.IsPackageFile)
			{
				// Files are named "<image file name>.<lcc name>.lcc". If "Lens" is taken, the loop
				// tries "Lens 1", then "Lens 2", and so on.
				var name = Path.Combine(dir, argVariant.Image.FileName + "." + argLccname + ".lcc");
				while (File.Exists(name))
				{
					argLccname = baseName + " " + Convert.ToString(counter++);
					name = Path.Combine(dir, argVariant.Image.FileName + "." + argLccname + ".lcc");
				}
				return argLccname;
			}
			else
			{
				// Check for existing LCCs in the package
				string lccName = baseName;
				// In a package, a name counts as used while PackageManager still returns a stream
				// for it, and the same counter suffix applies.
				while (PackageManager.GetLCCStream(argVariant.Image.AbsoluteFileSystemPath, lccName) != null)
				{
					lccName = baseName + " " + Convert.ToString(counter++);
				}
				return lccName;
			}
		}
	}
}
