namespace ALLATO.Core.Extensions;
using System;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.ModelEntities;

public static class VariantExtensions
{
    [NotNull]
    public static IPropertySet GetPropertySet([NotNull] this ICoreVariant argVariant, Boolean argIgnoreLocalAdjustments)
    {
        // The variant itself is the fallback when local adjustments are ignored or there is no
        // active layer, so the result is never null.
        IPropertySet propertySet = null;
        if (!argIgnoreLocalAdjustments)
        {
            propertySet = argVariant.LocalAdjustmentsLayers.ActiveLayer;
        }

        return propertySet ?? argVariant;
    }

    internal static bool InnerVariantEquals(this ICoreVariant source, ICoreVariant other)
    {
        if (ReferenceEquals(source, other))
        {
            return true;
        }

        // Same rule as image equality: wrappers match when they wrap the same variant object.
        if (source is BriviVelVariant sourceAsBriviVelVariant && other is BriviVelVariant otherAsBriviVelVariant)
        {
            // We expect two images with the same unique IDs in the same catalog to have the same underlying wrapped objects, but we don't automatically care about the IDs themselves
            // ReSharper disable once PossibleNullReferenceException
            return sourceAsBriviVelVariant.ReadOnlyWrappedVariant == otherAsBriviVelVariant.ReadOnlyWrappedVariant;
        }

        // A wrapper equals the raw variant it wraps, whichever side it is on.
        if (source is BriviVelVariant sourceAsBriviVelVariant1)
        {
            // Compare objects of the same underlying type if we know what that is.
            return sourceAsBriviVelVariant1.ReadOnlyWrappedVariant == other;
        }

        return other is BriviVelVariant otherAsBriviVelVariant1 && otherAsBriviVelVariant1.ReadOnlyWrappedVariant == source;
    }
}
