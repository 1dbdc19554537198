namespace ALLATO.PluginServiceInterfaces
{
    /// <summary>
    /// Names of variant values that plugins can read beyond the basic adjustments; callers take
    /// the property name from the member with nameof.
    /// </summary>
    public enum ExtendedValue
    {
        DenoiseMethod,
        StrayHairRemovalInnerAmount,
        StrayHairRemovalOuterAmount
    }
}
