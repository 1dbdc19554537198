/*
 * Keeps a sorted list of LCC profile names found in a library folder and builds profile file paths
 * from those names. It also offers static helpers that put an in-memory LCC profile on a variant
 * or a property layer. Before applying, they check compatibility by loading the profile through
 * LccLoader.LoadFullLCC and asking the image whether it accepts the handle. The undoable helpers
 * hand their action to an undo manager when one exists, and otherwise run it directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;

using ALLATO.Core;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.Lens;

using ALLATO.Framework;
using ModelCore = GARTARO.ModelCoreWrapper;


namespace ALLATO.Core.LCC
{
    public class LccManagementBase
    {
        /// <summary>
        /// Filled only by InitializeLibraryProfiles, which appends and sorts but does not clear, so
        /// each call adds the folder's names again.
        /// </summary>
        protected readonly List<string> LccnamesInLibrary = new List<string>();
        protected string LibraryPath;

        /// <summary>
        /// Group 1 takes the last run of characters without a slash or backslash before ".lcc",
        /// e.g. "C:\lib\Lens A.lcc" gives "Lens A" and "a.b.lcc" gives "a.b"; the pattern is not
        /// anchored at the end.
        /// </summary>
        public readonly Regex ReLccFilename = new Regex(@".*?([^\\/]+)\.lcc");

        public LccManagementBase(string argLibraryPath)
        {
            LibraryPath = argLibraryPath;
        }

        public ReadOnlyCollection<string> LCCNamesInLibrary
        {
            // Copies the list on every read, so callers get a snapshot that later scans do not
            // change.
            get { return new ReadOnlyCollection<string>(LccnamesInLibrary.ToArray()); }
        }

        public string[] InitializeLibraryProfiles()
        {
            var broken = new List<string>();

            // Creating a missing folder first lets GetFiles return an empty listing instead of
            // failing; only files directly in the folder are scanned.
            if (!Directory.Exists(LibraryPath))
                Directory.CreateDirectory(LibraryPath);
            foreach (var f in Directory.GetFiles(LibraryPath))
            {
                // A failure on one file records its path and moves on, so one bad entry does not
                // stop the scan; files that simply don't match are skipped without being reported.
                try
                {
                    var m = ReLccFilename.Match(f);
                    if (m.Success)
                    {
                        var lccname = m.Groups[1].Value;
                        LccnamesInLibrary.Add(lccname);
                    }
                }
                catch (Exception)
                {
                    broken.Add(f);
                }
            }

            // Sorts with the default string comparer, which is culture-sensitive.
            LccnamesInLibrary.Sort();

            return broken.ToArray();
        }

        //========================================================================

        public static void ApplyLCCToVariant(ICoreVariant argVariant, IPropertySet argDestinationLayer,
            ModelCore.McLCCProfile argSideCar,
            bool argAlsoEnableLensColorCastProperty, bool argIsSourceFile)
        {
            // With an undo manager the action goes to its Do; without one it runs directly and
            // nothing records it.
            SetLccAction action = new SetLccAction(argSideCar, argVariant, argDestinationLayer,
                argAlsoEnableLensColorCastProperty, argIsSourceFile);
            if (null != argVariant.UndoManager)
            {
                argVariant.UndoManager.Do(action);
            }
            else
            {
                action.Do();
            }
        }

        /// <summary>
        /// Apply an LCC profile to an image.<br/>
        /// This method can be used for applying an LCC to multiple source files.
        /// </summary>
        /// <param name="argVariant">The image to edit</param>
        /// <param name="argDestinationLayer">The layer to edit</param>
        /// <param name="argSideCar">The sidecar with LCC data</param>
        public static void ApplyLCCToVariantNonUndoable(ICoreVariant argVariant, IPropertySet argDestinationLayer, GARTARO.ModelCoreWrapper.McLCCProfile argSideCar)
        {
            // A missing variant or core image ends the call silently, before any check.
            var image = argVariant == null ? null : argVariant.CoreImage;
            if (image == null) return;
            // A null or empty profile skips both checks and is still written to the layer below.
            if (!(argSideCar == null || argSideCar.Empty))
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

            // Failures while writing the value or refilling lens curves are swallowed; the two
            // throws above are outside this block and reach the caller.
            try
            {
                argDestinationLayer.SetValue<ModelCore.McLCCProfile>("LCCSideCarInMemory", argSideCar);
                argVariant.FillLensCurves(false, argDestinationLayer, false);
            }
            catch { }
        }

        protected static bool ApplyLccidProfileFromImage(IVariant argSourceVariant, IVariant argDestinationVariant, bool argDefaultLCCApplyLightFalloffEnabled, float argDefaultLCCApplyLightFalloffValue)
        {
            // A null source gives a null profile, which the compatibility check rejects, so the
            // method returns false before any action is built.
            var lccid = argSourceVariant == null ? null : ((ICoreVariant)argSourceVariant).LCCSideCar;

            // test compatible
            if (!IsProfileCompatible(argDestinationVariant == null ? null : argDestinationVariant.Image, lccid))
            {
                return false;
            }

            var action = new SetLccActionFromImage(lccid, argDestinationVariant, argSourceVariant, true, false, argDefaultLCCApplyLightFalloffEnabled, argDefaultLCCApplyLightFalloffValue);

            // The action goes to the source variant's undo manager, not the destination's.
            if (argSourceVariant == null ? false : argSourceVariant.UndoManager != null)
            {
                argSourceVariant.UndoManager.Do(action);
            }
            else
            {
                action.Do();
            }

            return true;
        }



        public static void ApplyLccidProfileFromImageToStyleLayer(ICoreVariant argVariant, IPropertySet argStyleLayer, ModelCore.McLCCProfile argSideCar)
        {
            // A null or empty profile removes the layer value and returns before the calibration
            // checks.
            if ((argSideCar == null || argSideCar.Empty))
            {
                argStyleLayer.UnsetValue("LCCSideCarInMemory");
                return;
            }

            // Both checks throw before the layer is written, so on failure the layer keeps its old
            // value.
            var image = argVariant.CoreImage;
            if (!image.IsLensCastCalibrationPossible)
            {
                throw new InvalidOperationException("Lens Cast Calibration is not possible");
            }

            if (!IsProfileCompatible(image, argSideCar))
            {
                throw new InvalidOperationException("Lens Cast Calibration profile is not compatible with target argImage");
            }

            argStyleLayer.SetValue<ModelCore.McLCCProfile>("LCCSideCarInMemory", argSideCar);
        }

        public static bool IsFileProfileCompatible(ICoreImage argImage, ImgCore.SafeLCCSideCarHandle argHandle)
        {
            // Short-circuits, so IsCompatibleLCC is not asked when calibration is impossible.
            return (argImage.IsLensCastCalibrationPossible && argImage.IsCompatibleLCC(argHandle));
        }

        public static bool IsProfileCompatible(ICoreImage argImage, GARTARO.ModelCoreWrapper.McLCCProfile argData)
        {
            // The cheap checks come first, so the profile buffer is loaded only for a usable image
            // and a non-empty profile.
            if (argImage == null) return false;
            if (!argImage.IsLensCastCalibrationPossible)
                return false;

            if (argData == null || argData.Empty)
            {
                return false;
            }

            var hInMem = LccLoader.LoadFullLCC(argData, argImage);
            // An invalid handle from the load gives false without asking the image.
            return !hInMem.IsInvalid && IsFileProfileCompatible(argImage, hInMem);
        }

        public string LibraryLccpathFromLccname(string argLccname)
        {
            // Rebuilds a path from a name captured by the regex, e.g. "Lens A" under "C:\lib"
            // gives "C:\lib\Lens A.lcc".
            return Path.Combine(LibraryPath, argLccname) + ".lcc";
        }
    }
}
