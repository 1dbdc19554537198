/*
 * Adds imported images to collections and to albums by id, and variants to variant-based albums;
 * it can also remove everything.
 */
using System.Collections.Generic;
using ALLATO.ModelEntities.FeatureSpecific;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.Plugins;

public interface IImportedCollections
{
    void AddImage([NotNull] IImage argImage);

    void AddImageToAlbums([NotNull] IImage argImage, [NotNull] IEnumerable<string> argAlbumIds);

    void AddVariantToVariantBasedAlbums([NotNull] IVariant argVariant, 
        [NotNull] IEnumerable<string> argAlbumIds);

    void RemoveAll();
}
