/*
 * Defines a callback that produces ImageSettings for a given core image.
 */
using ALLATO.ImageCoreWrapper;

namespace ALLATO.Core
{
	public delegate ImageSettings ImageSettingsLoaderCallback(ICoreImage argImage);
}
