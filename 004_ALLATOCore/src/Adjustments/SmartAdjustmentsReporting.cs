/*
 * Holds property-name constants for the source and target face probability values, and has no
 * other members.
 */
using ALLATO.Framework.Threading;
using ALLATO.Localization;

#nullable enable

namespace ALLATO.Core.Adjustments;

internal sealed class SmartAdjustmentsReporting
{
    public const string SourceFaceProbabilityProperty = "SourceFaceProbability";
    public const string TargetFaceProbabilityProperty = "TargetFaceProbability";
}
