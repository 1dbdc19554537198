/*
 * Builds a standalone image object flagged as temporary from a file path, for use outside
 * persistent collections. The file format is checked first, then the image settings are loaded,
 * and a variant is created only if the loaded settings produced none. The result is null whenever
 * the format cannot be handled or variant creation fails.
 */
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Common.ImageCore;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections;

internal class TemporaryImageProvider : IImageProvider
{
	[CanBeNull]
	public BriviVelImage CreateImage(IBriviVelDocument argDocument, string argImageFileSystemPath, DateTime argImportDate,
		CoProcessingEngine argEngine, Action<ICoreVariant, IPropertySet> argOverrideDefaultsMethod,
		bool argDisableDefaultLensCorrection, bool argCheckforDuplicate)
	{
		// Calls straight through to the static builder, so callers that hold no provider instance
		// can build the same image.
		return CreateTemporaryImage(argDocument, argImageFileSystemPath, argImportDate, argEngine, argOverrideDefaultsMethod,
			argDisableDefaultLensCorrection, argCheckforDuplicate);
	}

	internal static BriviVelImage CreateTemporaryImage(IBriviVelDocument argDocument, string argImageFileSystemPath,
		DateTime argImportDate, CoProcessingEngine argEngine,
		Action<ICoreVariant, IPropertySet> argOverrideDefaultsMethod,
		bool argDisableDefaultLensCorrection, bool argCheckforDuplicate)
	{
		// The detected file format is passed on to the factory, so it is read only once here.
		if (!ImageCoreImage.CanHandle(argImageFileSystemPath, out var fileFormat))
		{
			return null;
		}

		var image = BriviVelImageFactory.Create(new ImageDBCachedProperties(),
			(BriviVelDocument)argDocument, image =>
				new ImageSettings(image.UndoManager),
			argImageFileSystemPath, null, argImportDate,
			BriviVelImage.ImageConstructFlags.TemporaryObject, argCheckforDuplicate, fileFormat);

		// Settings are loaded before the variant count is checked, since any existing variants
		// come from those settings.
		image.LoadSettings();
		if (image.CoreVariants.Count == 0)
		{
			// The empty options object is the last argument to CreateVariant; a null variant makes
			// the whole build fail.
			if (image.CreateVariant(argEngine, argOverrideDefaultsMethod, argDisableDefaultLensCorrection, new()) == null)
			{
				return null;
			}
		}

		return image;
	}
}
