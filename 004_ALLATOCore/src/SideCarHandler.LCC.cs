/*
 * Two concrete SideCarHandler subclasses supply the per-kind lookups the base class relies on:
 * where a sidecar file lives, how to pull it out of a package archive through PackageManager, and
 * how display names and persistable IDs are registered. The ICC handler resolves paths, names and
 * IDs through the image's FileLocationInfo and can also load bundled input color profiles. The LCC
 * handler uses the matching LCC methods on FileLocationInfo but has no bundled source. Lookups
 * that go through the weakly held image yield null once that image is gone.
 */
using System;
using System.IO;
using ALLATO.Common;
using ALLATO.Core.Package;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core {
    public class ICCSideCarHandler : SideCarHandler {

        public ICCSideCarHandler(ICoreImage argFileLocInfo) : base(argFileLocInfo) { }

        public override string RegisterPersistableID(McBuffer argBuffer, string argDisplayName) {
            return this.Img?.FileLocationInfo?.RegisterICCProfileDisplayName(argBuffer.rawData, argDisplayName);
        }

        public override string GetDisplayNameForLocalSideCar(string argSideCarPersistableId) {
            return this.Img?.FileLocationInfo?.GetICCDisplayName(argSideCarPersistableId);
        }

        public override string GetDisplayNameForBundledSideCar(string argSideCarPersistableId) {
            // Resolved through the global color profile library rather than the image, so it works
            // without the image; an unknown ID gives a null path, for which
            // Path.GetFileNameWithoutExtension returns null.
            return Path.GetFileNameWithoutExtension(EnvironmentCommon.Default.ColorProfileLibrary.GetBundledInputColorProfile(argSideCarPersistableId)?.Path);
        }

        protected override string GetSideCarPath(string argId) {
            return this.Img?.FileLocationInfo?.IccFile(argId);
        }

        public override bool TryLoadFromBundledSideCar(McSideCarID argId, out McBuffer argPath) {
            // Unlike the display-name lookup above, the bundled profile is found through the
            // image, keyed by the sidecar ID's file name, and the buffer is built from the
            // profile's path.
            var p = this.Img?.GetBundledInputColorProfile(argId.FileName)?.Path;
            argPath = p!=null ? new McBuffer(p) : null;
            return argPath != null;
        }

        protected override MemoryStream GetStreamFromEip(string argEipPath, string argSideCarId) {
            return PackageManager.GetICCStream(argEipPath, argSideCarId);
        }
    }

    public class LCCSidecarHandler : SideCarHandler {

        public LCCSidecarHandler(ICoreImage argImg) : base(argImg) { }

        protected override string GetSideCarPath(string argId) {
            return this.Img?.FileLocationInfo?.LccFile(argId);
        }

        protected override MemoryStream GetStreamFromEip(string argEipPath, string argSideCarId) {
            return PackageManager.GetLCCStream(argEipPath, argSideCarId);
        }

        public override string RegisterPersistableID(McBuffer argBuffer, string argDisplayName) {
            return this.Img?.FileLocationInfo?.RegisterLCCProfileDisplayName(argBuffer.rawData, argDisplayName);
        }

        public override string GetDisplayNameForLocalSideCar(string argSideCarPersistableId) {
            return this.Img?.FileLocationInfo?.GetLCCDisplayName(argSideCarPersistableId);
        }

        public override string GetDisplayNameForBundledSideCar(string argSideCarPersistableId) {
            // No bundled LCC sidecars exist here, so asking for a bundled name always throws.
            throw new NotSupportedException();
        }

        public override bool TryLoadFromBundledSideCar(McSideCarID argId, out McBuffer argPath) {
            // The out buffer is null and the result false on every call.
            argPath = null;
            return false;
        }
    }

}
