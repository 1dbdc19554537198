/*
 * Supplies LCC sidecars for one image in the same way as the ICC handler: local files and
 * registration go through the image's file location info, and EIP packages go through the package
 * manager, but there is no bundled source.
 */
using ALLATO.Core.SideCarHandling;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using System.IO;
using System;
using ALLATO.Core.Package;

namespace ALLATO.Core.SideCarHandling
{
	public class LCCSidecarHandler : SideCarHandlerWithImage
	{
		public LCCSidecarHandler(ICoreImage argImg) : base(argImg)
		{
		}

		protected override string GetSideCarPath(string argId)
		{
			return Img?.FileLocationInfo?.LccFile(argId);
		}

		protected override MemoryStream GetStreamFromEip(string argEipPath, string argSideCarId)
		{
			return PackageManager.GetLCCStream(argEipPath, argSideCarId);
		}

		public override string RegisterPersistableID([NotNull] McBuffer argBuffer, string argDisplayName)
		{
			return Img?.FileLocationInfo?.RegisterLCCProfileDisplayName(argBuffer.rawData, argDisplayName);
		}

		public override string GetDisplayNameForLocalSideCar(string argSideCarPersistableId)
		{
			return Img?.FileLocationInfo?.GetLCCDisplayName(argSideCarPersistableId);
		}

		public override string GetDisplayNameForBundledSideCar(string argSideCarPersistableId)
		{
			// Callers must not ask for bundled display names here, because
			// TryLoadFromBundledSideCar never reports a bundled LCC sidecar.
			throw new NotSupportedException();
		}

		public override bool TryLoadFromBundledSideCar(McSideCarID argId, out McBuffer argPath)
		{
			// LCC does not have bundled side cars.
			argPath = null;
			return false;
		}
	}
}
