/*
 * Bundles an image's load settings with its properties in one collection and its optional stack,
 * so they travel together after being read from the database.
 */
using System.Data.SQLite;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Localization;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Persistency;

public class ImageRelatedData
{
    /// <summary>
    /// Stores the arguments as given without checking them.
    /// </summary>
    public ImageRelatedData([NotNull] ILoadImageSettings argImage,
        [NotNull] ImageCollectionPropertiesData argImageCollectionProperties,[CanBeNull] StackDatabaseData argStack)
    {
        Image = argImage;
        ImageCollectionProperties = argImageCollectionProperties;
        // Null when the image belongs to no stack.
        Stack = argStack;
    }

    /// <summary>
    /// The image's properties in the collection given as read with the image row; the collection
    /// is the stack's, when there is one.
    /// </summary>
    internal ImageRelatedData([NotNull] ILoadImageSettings argImage, [NotNull] ImageCollectionLinkData argCollectionLink, [CanBeNull] StackDatabaseData argStack)
        : this(argImage, new ImageCollectionPropertiesData(argCollectionLink.IsExpanded, argCollectionLink.ManualSortingIndex,
            argStack?.CollectionDatabaseId ?? -1, argImage.ImageDatabaseID), argStack)
    {
    }

    [NotNull]
    public ILoadImageSettings Image { get; }

    /// <summary>
    /// When built from a collection link with no stack, the collection id here is -1.
    /// </summary>
    [NotNull]
    public ImageCollectionPropertiesData ImageCollectionProperties { get; }

    /// <summary>
    /// Exposed through the interface, though the constructor takes the concrete StackDatabaseData.
    /// </summary>
    [CanBeNull]
    public IStackDatabaseData Stack { get; }
}
