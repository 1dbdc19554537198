using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.Resources;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.UndoSupport;
    using I18N = ALLATO.Core.Resources.I18N;


/// <summary>
/// Removes images from an album (their variants, or all of them); undoing puts them back.
/// The progress callback is the document's (trashing progress), called with restoring on undo.
/// </summary>
internal class RemoveImagesFromAlbumAction : UndoableAction
{
    [NotNull]
    private readonly IImage[] m_images;
    [CanBeNull]
    private readonly Action<IAsyncOperationProgressHandlerArgs, bool> m_progressUpdate;
    [NotNull]
    private readonly IAlbumCollection m_album;
    private readonly bool m_removeAllVariants;
    private List<IVariant> m_removedVariants = new List<IVariant>();

    public RemoveImagesFromAlbumAction([NotNull] IEnumerable<IImage> argImages, [CanBeNull] Action<IAsyncOperationProgressHandlerArgs, bool> argProgressUpdate,
        [NotNull] IAlbumCollection argAlbum, bool argRemoveAllVariants)
    {
        m_images = argImages.ToArray();
        m_progressUpdate = argProgressUpdate;
        m_album = argAlbum;
        m_removeAllVariants = argRemoveAllVariants;
    }

    public override void Do()
    {
        // Only the variants the album holds are removed (all of the image's when asked), so undo
        // returns exactly those.
        var held = new HashSet<IVariant>(m_album.GetAllVariants());
        m_removedVariants = m_images.SelectMany(i => i.Variants).Where(v => m_removeAllVariants || held.Contains(v)).ToList();
        m_album.RemoveVariants(m_removedVariants);
    }

    public override void Undo()
    {
        m_album.AddVariants(m_removedVariants);
    }

    public override string Name => I18N.CATALOG_REMOVE_IMAGE_FROM_ALBUM;
}

/// <summary>
/// Removes images from every album of a project; undoing puts each back into the albums it left.
/// </summary>
internal class RemoveImagesFromProjectAction : UndoableAction
{
    [NotNull]
    private readonly IImage[] m_images;
    [CanBeNull]
    private readonly Action<IAsyncOperationProgressHandlerArgs, bool> m_progressUpdate;
    [NotNull]
    private readonly ICollection m_project;
    private readonly List<KeyValuePair<IAlbumCollection, List<IVariant>>> m_removed = new List<KeyValuePair<IAlbumCollection, List<IVariant>>>();

    public RemoveImagesFromProjectAction([NotNull] IEnumerable<IImage> argImages, [CanBeNull] Action<IAsyncOperationProgressHandlerArgs, bool> argProgressUpdate,
        [NotNull] ICollection argProject)
    {
        m_images = argImages.ToArray();
        m_progressUpdate = argProgressUpdate;
        m_project = argProject;
    }

    public override void Do()
    {
        m_removed.Clear();
        var variants = new HashSet<IVariant>(m_images.SelectMany(i => i.Variants));
        foreach (var album in m_project.GetAllCollectionsWithChildrenRecursive().OfType<IAlbumCollection>())
        {
            var held = album.GetAllVariants().Where(variants.Contains).ToList();
            if (held.Count == 0)
            {
                continue;
            }

            album.RemoveVariants(held);
            m_removed.Add(new KeyValuePair<IAlbumCollection, List<IVariant>>(album, held));
        }
    }

    public override void Undo()
    {
        foreach (var pair in m_removed)
        {
            pair.Key.AddVariants(pair.Value);
        }
    }

    public override string Name => I18N.REMOVE_IMAGE_FROM_PROJECT;
}
