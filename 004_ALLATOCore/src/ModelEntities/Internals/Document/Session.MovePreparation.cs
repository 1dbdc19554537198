using System.Linq;
using ALLATO.Framework;
using ALLATO.Framework.Iterating;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
	internal sealed partial class Session
	{
		/// <summary>
		/// The images that can be moved: their pending settings are saved first (the save thread
		/// gets the dirty ones, and the move waits, as the retry settings say, until their settings
		/// file is written); an image still dirty then is left out of the move.
		/// </summary>
		private IImage[] PrepareImagesForMove(IImage[] argImages)
		{
			var images = argImages.Where(i => i != null && i.IsFileAvailable).ToArray();
			var dirty = images.Where(IsSettingsFileDirty).ToArray();
			if (dirty.Length == 0)
			{
				return images;
			}

			SaveDirtyImages(dirty);
			Retry.WhileFalse(() => !dirty.Any(IsSettingsFileDirty), m_saveImagesBeforeMoveRetrySettings).Wait();

			var stillDirty = dirty.Where(IsSettingsFileDirty).ToList();
			foreach (var image in stillDirty)
			{
				Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.IMAGE_CORE, "The settings of " + image.FullpathFilename + " could not be saved; the image is not moved.");
			}

			return images.Except(stillDirty).ToArray();
		}

		private static bool IsSettingsFileDirty(IImage argImage)
		{
			return (argImage.IsDirty & ImageSettings.DirtyEnum.SettingsFileDirty) == ImageSettings.DirtyEnum.SettingsFileDirty;
		}
	}
}
