using ImgCore;
using ALLATO.Core.Interfaces;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using System;
using System.IO;
using ALLATO.Core.Package;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core.LCC
{
    /// <summary>
    /// Manager for all LCC Calibration related 
    /// </summary>
    public class LccManager
    {

        /// <summary>
        /// Apply argProfile to argVariant and dependent images
        /// </summary>
        public static void ApplyLCCToVariant(ICoreVariant argVariant, IPropertySet argDestinationLayer, McLCCProfile argSideCar, bool argAlsoEnableLensColorCastProperty, bool argIsSourceFile)
        {
            // Wrapped in an action so the change can be undone when the variant has an undo
            // manager.
            SetLccAction lAction = new SetLccAction(argSideCar, argVariant, argDestinationLayer, argAlsoEnableLensColorCastProperty, argIsSourceFile);
            if (argVariant.UndoManager != null)
            {
                argVariant.UndoManager.Do(lAction);
            }
            else
            {
                // Without an undo manager the action runs directly and cannot be undone.
                lAction.Do();
            }
        }

        public static void ApplyLCCToVariantNonUndoable(ICoreVariant argVariant, IPropertySet argDestinationLayer, McLCCProfile argSideCar)
        {
            ICoreImage lImage = argVariant?.CoreImage;
            if (lImage == null)
            {
                return;
            }
            // A null or empty profile skips the checks and is still written to the layer, which
            // clears the calibration.
            if (argSideCar != null && !argSideCar.Empty)
            {
                if (!lImage.IsLensCastCalibrationPossible)
                {
                    throw new InvalidOperationException("Lens Cast Calibration is not possible");
                }

                if (!IsProfileCompatible(lImage, argSideCar))
                {
                    throw new InvalidOperationException("Lens Cast Calibration profile is not compatible with target argImage");
                }
            }
            // Failures while storing the profile or rebuilding lens curves are swallowed, so the
            // caller gets no signal that this step failed.
            try
            {
                argDestinationLayer.SetValue("LCCSideCarInMemory", argSideCar);
                argVariant.FillLensCurves(false, argDestinationLayer, false);
            }
            catch
            {
            }
        }

        public static bool ApplyLccidProfileFromImage(IVariant argSourceVariant, IVariant argDestinationVariant, bool argDefaultLCCApplyLightFalloffEnabled, float argDefaultLCCApplyLightFalloffValue)
        {
            // Either variant may be null; IsProfileCompatible then returns false and nothing is
            // applied.
            var sideCar = argSourceVariant?.LCCSideCar;
            var destinationImage = argDestinationVariant?.Image;

            if (!IsProfileCompatible(destinationImage, sideCar))
            {
                return false;
            }

            // Load profile
            SetLccActionFromImage lAction = new SetLccActionFromImage(sideCar, argDestinationVariant, argSourceVariant, true, false, argDefaultLCCApplyLightFalloffEnabled, argDefaultLCCApplyLightFalloffValue);

            // Apply
            if (argSourceVariant?.UndoManager != null)
            {
                // Undo goes to the source variant's manager, even though the change lands on the
                // destination variant.
                argSourceVariant.UndoManager.Do(lAction);
            }
            else
            {
                lAction.Do();
            }
            return true;
        }

        public static void ApplyLccidProfileFromImageToStyleLayer(ICoreVariant argVariant, IPropertySet argStyleLayer, McLCCProfile argSideCar)
        {
            // A null or empty profile removes the style layer's value instead of storing an empty
            // profile.
            if (argSideCar == null || argSideCar.Empty)
            {
                argStyleLayer.UnsetValue("LCCSideCarInMemory");
            }
            else
            {
                // Unlike the other paths, argVariant and its CoreImage are not null-checked here.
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
        }

        /// <summary>
        /// Check compatibility of given argData with argImage.
        /// </summary>
        /// <param name="argImage">Images</param>
        /// <param name="argHandle">Given profile</param>
        /// <returns>True, if profile is compatible, otherwise false</returns>
        public static bool IsFileProfileCompatible(ICoreImage argImage, SafeLCCSideCarHandle argHandle)
        {
            // Both conditions are required; && stops at the first, so the handle is not checked
            // when calibration is impossible.
            return argImage.IsLensCastCalibrationPossible && argImage.IsCompatibleLCC(argHandle);
        }

        /// <summary>
        /// Check compatibility of given argData with argImage.
        /// </summary>
        /// <param name="argImage">Images</param>
        /// <param name="argData">Given profile</param>
        /// <returns>True, if profile is compatible, otherwise false</returns>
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
            if (argData == null || argData.Empty)
            {
                return false;
            }
            // The profile is loaded against the target image; an invalid handle means it cannot be
            // used there.
            SafeLCCSideCarHandle lHandleFromMcProfile = LccLoader.LoadFullLCC(argData, argImage);
            if (lHandleFromMcProfile.IsInvalid)
            {
                return false;
            }
            return IsFileProfileCompatible(argImage, lHandleFromMcProfile);
        }

        /// <summary>
        /// <para>Generates unique next available name with sufix.</para>
        /// <para>If <paramref name="argLccname"/> is null, default name is take from <see cref="IPathProvider.DisplayName"/></para>
        /// <para>If argAlsoStore = true - if profile with such name exists in the argImage,
        /// sufix " 1" is added and returned, if such name exists, sufix " 2" is added... (McacMetadata)</para>
        /// <para>If argAlsoStore = false - if profile with such name exists in the image,
        /// sufix " 1" is added and returned, if such name exists, sufix " 2" is added...
        /// till file does not exist (.lcc)</para>
        /// </summary>
        /// <param name="argVariant">Image, in which name the profile will be stored</param>
        /// <param name="argLccname">Name to store lcc under</param>
        /// <returns>Original name with optionally " 1", " 2",... added</returns>
        public static string GetNextAvailableName([NotNull] IVariant argVariant, string argLccname)
        {
            //name
            if (argLccname == null)
            {
                // Falls back to the image's display name when no name is given.
                argLccname = argVariant.Image.DisplayName; //IVariant.DisplayName only returns File name
            }
            //counter
            int lCounter = 1;
            string lFirstLccName = argLccname;
            //dir
            string lDir = Path.GetDirectoryName(argVariant.Image.FileLocationInfo.SettingsFile);
            // With no settings directory there is nowhere to look for clashes, so the name is
            // returned unchanged.
            if (lDir == null)
            {
                return argLccname;
            }

            //MCAC
            if (!argVariant.Image.IsPackageFile)
            {
                //Check if specified lcc exists
                string lPath = Path.Combine(lDir, argVariant.Image.FileName + "." + argLccname + ".lcc");
                // Suffixes count up from the base name, e.g. "Lens", "Lens 1", "Lens 2", until no
                // file named <image>.<name>.lcc exists.
                while (File.Exists(lPath))
                {
                    argLccname = lFirstLccName + " " + Convert.ToString(lCounter++);
                    lPath = Path.Combine(lDir, argVariant.Image.FileName + "." + argLccname + ".lcc");
                }
                return argLccname;
            }
            //McAc-metadata
            string lNewLccName = lFirstLccName;
            // Package files keep profiles inside the package, so a clash is any name for which a
            // stream is found.
            while (PackageManager.GetLCCStream(argVariant.Image.AbsoluteFileSystemPath, lNewLccName, 0u) != null)
            {
                lNewLccName = lFirstLccName + " " + Convert.ToString(lCounter++);
            }
            //return
            return lNewLccName;
        }
    }
}
