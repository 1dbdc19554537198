/*
 * Builds CoreRetouchingLayer instances, either from a variant whose IUndo undo manager the layer
 * reuses, or from a property set with a given undo manager or a temporary no-undo one.
 */
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core.Retouching;

public class CoreRetouchingLayerFactory
{
    public static CoreRetouchingLayer CreateRetouchingLayer(ICoreVariant argVariant)
    {
        // The cast throws InvalidCastException if the variant does not implement IUndo.
        IUndoManager undoManager = ((IUndo)argVariant).UndoManager;
        return new CoreRetouchingLayer(argVariant, undoManager);
    }

    public static CoreRetouchingLayer CreateRetouchingLayerWithProperties(IReadOnlyPropertySet argProperties,
        IUndoManager? argUndoManager = null)
    {
        return new CoreRetouchingLayer(argProperties,
            argUndoManager ?? ALLATO.Core.UndoSupport.NoUndoManager.CreateForTemporaryUse("CreateRetouchingLayerWithProperties"));
    }
}
