/*
 * Base for handlers that load and stash binary sidecar data as McBuffer objects for
 * IMcSideCarHandler. A sidecar is located through the subclass's GetSideCarPath. It is then read
 * from a package archive through the subclass's GetStreamFromEip or straight from disk, as
 * PackageManager.IsPackageFile decides. Separately, undo copies are written to and read from a
 * folder under the system temp path with a .tmp suffix, and ClearUndoDirectory wipes that folder.
 * Failures here become a false result or a silent no-op rather than an exception.
 */
using System;
using System.IO;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.Package;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core {

    /// <summary>
    /// Abstract type that treats very similar side cars like LCC and Display Profiles.
    /// Hooks up onto the GARTARO.ModelCoreWrapper.IMcSideCarHandler interface,
    /// with added C1 image location/info like File Locations.
    /// </summary>
    public abstract class SideCarHandler : IMcSideCarHandler {

        /// <summary>
        /// Null when the temp path could not be obtained or created; every undo-location method
        /// checks it first and then does nothing.
        /// </summary>
        [CanBeNull] protected readonly string TmpDirectory;
        /// <summary>
        /// Held weakly, so the handler does not keep the image alive.
        /// </summary>
        [NotNull] protected readonly System.WeakReference<ICoreImage> WeakImg;

        protected static string GetNameWithExtensions(string argS) {
            // For example "abc" becomes "abc.tmp"; writing and loading both use this, so they
            // agree on the file name.
            return argS + ".tmp";
        }

        protected SideCarHandler([NotNull] ICoreImage argImg) {
            if (argImg == null) {
                throw new NullReferenceException(nameof(argImg));
            }

            // A failure here is not fatal: construction continues with TmpDirectory null, which
            // switches off the undo-location features.
            try {
                this.TmpDirectory = Path.GetTempPath();
                System.IO.Directory.CreateDirectory(this.TmpDirectory);
            } catch (Exception) {
                this.TmpDirectory = null;
            }
            this.WeakImg = new System.WeakReference<ICoreImage>(argImg);
        }

        protected ICoreImage Img => LoadImg();

        private ICoreImage LoadImg() {
            // Returns null once the image has been collected, which is why subclasses reach it
            // through ?. chains.
            return this.WeakImg.TryGetTarget(out ICoreImage o) ? o : null;
        }

        #region UsersInterface

        public void ClearUndoDirectory(string argDir) {
            if (TmpDirectory == null) {
                return;
            }
            try {
                // argDir is resolved under the temp folder; Delete with true removes the folder
                // and everything in it, and any error is swallowed.
                var wd = Path.Combine(this.TmpDirectory, argDir);
                if (System.IO.Directory.Exists(wd)) {
                    System.IO.Directory.Delete(wd, true);
                }
            } catch {
                /* Whatever */
            }
        }

        public abstract string RegisterPersistableID(McBuffer argBuffer, string argDisplayName);

        public abstract string GetDisplayNameForLocalSideCar(string argSideCarPersistableId);

        public abstract string GetDisplayNameForBundledSideCar(string argSideCarPersistableId);

        public bool TryWriteToUndoLocation(string argDir, string argName, McBuffer argBuffer) {
            if (TmpDirectory == null) {
                return false;
            }
            try {
                // The path is temp/argDir/argName.tmp, exactly the one TryLoadFromUndoLocation
                // reads back.
                var d = Path.Combine(this.TmpDirectory, argDir, GetNameWithExtensions(argName));
                FileHelpers.WriteAllBytesRecursively(d, argBuffer.rawData);
            } catch (Exception) {
                return false;
            }
            return true;
        }

        public bool TryLoadFromUndoLocation(string argDir, string argName, out McBuffer argBuffer) {
            argBuffer = null;
            if (TmpDirectory == null) {
                return false;
            }
            try {
                var path = Path.Combine(this.TmpDirectory, argDir, GetNameWithExtensions(argName));
                // A missing or unreadable file throws here, which becomes false with argBuffer
                // left null.
                argBuffer = new McBuffer(File.ReadAllBytes(path));
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a side car from disk, without considering if it is in an archive or not.
        /// </summary>
        protected static bool HandleRaw(string argSideCarPath, out McBuffer argBuffer) {
            argBuffer = null;
            try {
                if (!File.Exists(argSideCarPath)) {
                    return false;
                }
                argBuffer = new McBuffer(File.ReadAllBytes(argSideCarPath));
                return true;
            } catch {
                argBuffer = null;
                return false;
            }
        }

        public bool TryLoadFromSideCar(McSideCarID argId, out McBuffer argBuffer) {
            argBuffer = null;
            // The subclass maps the ID's file name to a path; null, for example once the image is
            // gone, means there is nothing to load.
            var sidecarPath = this.GetSideCarPath(argId.FileName);
            if (sidecarPath == null) {
                return false;
            }

            // We want to load a sidecar from eips, or from a normal file
            // In the case of eips, load from the path registred on the C1 image
            return PackageManager.IsPackageFile(sidecarPath)
                       ? HandleEip(sidecarPath, argId.FileName, out argBuffer)
                       : HandleRaw(sidecarPath, out argBuffer);
        }

        private bool HandleEip(string argEipPath, string argId, out McBuffer argBuffer) {
            argBuffer = null;
            MemoryStream ms = null;
            try {
                // Any exception from the archive read is swallowed and treated like a null stream,
                // giving false.
                ms = GetStreamFromEip(argEipPath, argId);
            } catch { /* Whatever */ }
            if (ms == null) {
                return false;
            }

            // ToArray copies the whole stream contents regardless of its current position.
            argBuffer = new McBuffer(ms.ToArray());
            return true;
        }

        public abstract bool TryLoadFromBundledSideCar(McSideCarID argId, out McBuffer argPath);

        protected abstract string GetSideCarPath(string argId);
        protected abstract MemoryStream GetStreamFromEip(string argEipPath, string argSideCarId);

        #endregion

    }
}
