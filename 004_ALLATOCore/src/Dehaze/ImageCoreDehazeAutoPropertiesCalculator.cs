/*
 * Computes automatic dehaze settings for one variant. It reads the variant's core image handle and
 * process settings, derives a haze colour for the given layer index and dehaze levels for the
 * image, and packs both into a DehazeAutoProperties result.
 */
using System;
using ALLATO.Common;
using ALLATO.ImageCoreWrapper.Dehaze;
using ALLATO.ImageCoreWrapper.ImageCore;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Dehaze;

internal sealed class ImageCoreDehazeAutoPropertiesCalculator : IDehazeAutoPropertiesCalculator
{
    public DehazeAutoProperties Calculate([NotNull] ICoreVariant argVariant, int argLayerIndexIgnoringDisabledLayers)
    {
        IImageCoreImage? image = argVariant.CoreImage.Handle;
        // A missing handle fails at once with an exception instead of returning default
        // properties.
        if (image == null)
        {
            throw new NullReferenceException("Image handle was NULL when Calculate() in ImageCoreDehazeAutoPropertiesCalculator");
        }

        var processSettings = argVariant.GetProcessSettings();
        ColorRGB hazeColor = DehazeOperations.ComputeHazeColor(image, processSettings, argLayerIndexIgnoringDisabledLayers);
        DehazeLevels dehaze = DehazeOperations.ComputeDehazeLevels(image, processSettings);
        return new DehazeAutoProperties(hazeColor, dehaze);
    }
}
