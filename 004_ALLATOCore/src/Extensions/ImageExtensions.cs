namespace ALLATO.Core.Extensions;
using System.Collections.Generic;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Persistency;
using static ALLATO.Framework.Log;
using ALLATO.ModelEntities;

    using Log = Framework.Log;
internal static class ImageExtensions
{
    internal static List<IPersistencyImage> FilterDirtyImages(this IEnumerable<IImage> argImages, ImageSettings.DirtyEnum argType)
    {
        List<IPersistencyImage> filtered = new();
        foreach (IImage image in argImages)
        {
            // Images that cannot be persisted are logged and skipped rather than failing the whole
            // batch.
            if (image is not IPersistencyImage persistentImage)
            {
                Log.LogLine(TraceLevel.Debug, TraceTag.Image, $"WARNING : Can't save file to database {image}");
                continue;
            }

            // Every flag in argType must be set, so asking for A|B skips an image dirty in A only;
            // images whose settings are not loaded are never returned.
            if (persistentImage.SettingsLoaded && persistentImage.Settings != null && (persistentImage.IsDirty & argType) == argType)
            {
                filtered.Add(persistentImage);
            }
        }

        return filtered;
    }

    internal static bool InnerImageEquals(this ICoreImage image, ICoreImage otherImage)
    {
        if (ReferenceEquals(image, otherImage))
        {
            return true;
        }

        // Two wrappers match when they wrap the same object, even if they are different wrapper
        // instances.
        if (image is BriviVelImage sourceAsBriviVelImage && otherImage is BriviVelImage otherAsBriviVelImage)
        {
            // We expect two images with the same unique IDs in the same catalog to have the same underlying wrapped objects, but we don't automatically care about the IDs themselves
            // ReSharper disable once PossibleNullReferenceException
            return sourceAsBriviVelImage.ReadOnlyWrappedImage == otherAsBriviVelImage.ReadOnlyWrappedImage;
        }

        // A wrapper also equals the bare object it wraps, in either argument order.
        if (image is BriviVelImage sourceAsBriviVelImage1)
        {
            // Compare objects of the same underlying type if we know what that is.
            return sourceAsBriviVelImage1.ReadOnlyWrappedImage == otherImage;
        }

        return otherImage is BriviVelImage otherAsBriviVelImage1 && otherAsBriviVelImage1.ReadOnlyWrappedImage == image;
    }
}
