/*
 * Supplies ICC colour profile sidecars for one image. Local profiles are located, named and
 * registered through the image's file location info, bundled ones come from the shared colour
 * profile library, and profiles inside an EIP package are read through the package manager. The
 * base class chooses which source TryLoadFromSideCar uses.
 */
using System.IO;
using ALLATO.Common;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.SideCarHandling
{
	public class ICCSideCarHandler : SideCarHandlerWithImage
	{
		public ICCSideCarHandler(ICoreImage argFileLocInfo) : base(argFileLocInfo)
		{
		}

		public override string RegisterPersistableID([NotNull] McBuffer argBuffer, string argDisplayName)
		{
			// Yields null when there is no image or no file location info; argBuffer itself must
			// be non-null because rawData is read without a check.
			return Img?.FileLocationInfo?.RegisterICCProfileDisplayName(argBuffer.rawData, argDisplayName);
		}

		public override string GetDisplayNameForLocalSideCar(string argSideCarPersistableId)
		{
			return Img?.FileLocationInfo?.GetICCDisplayName(argSideCarPersistableId);
		}

		public override string GetDisplayNameForBundledSideCar(string argSideCarPersistableId)
		{
			var result = EnvironmentCommon.Default.ColorProfileLibrary.GetBundledInputColorProfile(argSideCarPersistableId);
			// A profile the library does not know gives a null path, and
			// Path.GetFileNameWithoutExtension passes null through, so the caller gets null rather
			// than an exception.
			return Path.GetFileNameWithoutExtension(result?.Path);
		}

		protected override string GetSideCarPath(string argId)
		{
			return Img?.FileLocationInfo?.IccFile(argId);
		}

		public override bool TryLoadFromBundledSideCar(McSideCarID argId, out McBuffer argPath)
		{
			string path = EnvironmentCommon.Default.ColorProfileLibrary.GetBundledInputColorProfile(argId.FileName)?.Path;
			// Success depends only on the library returning a profile with a path; the file behind
			// that path is not checked here.
			argPath = path != null ? new McBuffer(path) : null;
			return argPath != null;
		}

		protected override MemoryStream GetStreamFromEip(string argEipPath, string argSideCarId)
		{
			return Package.PackageManager.GetICCStream(argEipPath, argSideCarId);
		}
	}
}
