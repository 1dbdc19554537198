using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Resources;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.UndoSupport;
using GARTARO.ResharperAnnotations;
namespace ALLATO.Core.UndoSupport;
    using I18N = ALLATO.Core.Resources.I18N;


#region Image undo actions

/// <summary>
/// This undoable action removes the variants of an image from all album collections the image is in,
/// and undoing the action adds the variants to those collections again.
/// </summary>
internal class RemoveImageFromAllCollectionsAction : UndoableAction
{
    /// <summary>
    /// Create the action
    /// </summary>
    /// <param name="argImage">The image to remove from the collections</param>
    public RemoveImageFromAllCollectionsAction([NotNull] BriviVelImage argImage)
    {
        m_image = argImage;
    }

    public override void Do()
    {
        m_albumCollections.Clear();
        // Stacks is copied with ToList, so the loop does not enumerate it while RemoveVariants
        // runs. The stack element of the tuple is discarded.
        foreach ((IAlbumCollection collection, _) in m_image.Stacks.ToList()
                     .Where(argStack => argStack?.Collection is IAlbumCollection)
                     .Select(argStack => (argStack?.Collection as IAlbumCollection, (Stack?)argStack)))
        {
            collection!.RemoveVariants(m_image.Variants);
            // The list is cleared at the start of Do, and a collection reached through two stacks
            // is recorded once.
            if (!m_albumCollections.Contains(collection))
                m_albumCollections.Add(collection);
        }
    }

    public override void Undo()
    {
        foreach (IAlbumCollection collection in m_albumCollections)
        {
            // Adds back the image's variants as they are when Undo runs, not as they were when Do
            // ran.
            collection.AddVariants(m_image.Variants);
        }
    }

    public override string Name => I18N.REMOVE_IMAGE_FROM_ALBUMS;

    [NotNull]
    private readonly BriviVelImage m_image;

    [NotNull]
    private readonly List<IAlbumCollection> m_albumCollections = [];
}

#endregion
