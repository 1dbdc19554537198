/*
 * Defines string constants naming the IsExpanded and Expanded properties, so callers can refer to
 * them without literals.
 */
#region Using Directives


#endregion

namespace ALLATO.Core
{
    public static class PropertiesIImageCollectionLinkData
    {
        public const string IsExpandedProperty = "IsExpanded";
    }

    public static class PropertiesIImagesStack
    {
        public const string ExpandedProperty = "Expanded";
    }

}
