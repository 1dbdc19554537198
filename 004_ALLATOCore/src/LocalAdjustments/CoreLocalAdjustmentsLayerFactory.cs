/*
 * Builds CoreLocalAdjustmentsLayer instances, either from a mask or from an image and one of its
 * variants. The public adjustment path and the internal repair path both check that the variant
 * belongs to the image, then call Create. Create makes an image-compatible mask, takes the undo
 * manager from the variant and names the layer if asked. It then links the layer to the variant,
 * resets its properties to defaults and posts a creation message on the optional bus.
 */
using System;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Messaging;
using ALLATO.Framework.Messaging;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core.LocalAdjustments;

public static class CoreLocalAdjustmentsLayerFactory
{
    public static CoreLocalAdjustmentsLayer CreateByMask(
        LocalAdjustmentsMask argMask,
        IUndoManager argUndoManager)
    {
        return new CoreLocalAdjustmentsLayer(argMask, argUndoManager);
    }

    public static CoreLocalAdjustmentsLayer CreateWithProperties(
        LocalAdjustmentsMask argMask,
        IReadOnlyPropertySet argProperties,
        IUndoManager? argUndoManager = null)
    {
        // A null undo manager is replaced by a temporary no-undo manager tagged with this method's
        // name, so the layer constructor always receives one.
        argUndoManager ??= ALLATO.Core.UndoSupport.NoUndoManager.CreateForTemporaryUse(nameof(CreateWithProperties));
        return new CoreLocalAdjustmentsLayer(argMask, argProperties, argUndoManager);
    }

    public static CoreLocalAdjustmentsLayer CreateAdjustmentLayer(
        ICoreImage argImage,
        ICoreVariant argVariant,
        string? argLayerName = null,
        IMessageBus? argGlobalBus = null)
    {
        // The variant's own CoreImage must be the passed image; a mismatch throws before any mask
        // is made.
        if (argVariant.CoreImage != argImage)
            throw new ArgumentException($"The variant is assumed to belong to the specified image. Solution: pass correct corresponding image and variant");

        return Create(argImage, argVariant, argLayerName, CoreCloneMethod.None, argGlobalBus);
    }

    internal static CoreLocalAdjustmentsLayer CreateRepairLayer(
        ICoreImage argImage,
        ICoreVariant argVariant,
        CoreCloneMethod argMethod,
        string? argLayerName = null,
        IMessageBus? argGlobalBus = null)
    {
        if (argVariant.CoreImage != argImage)
            throw new ArgumentException($"The variant is assumed to belong to the specified image. Solution: pass correct corresponding image and variant");

        // Any method other than the two repair kinds throws here, including None.
        if (argMethod is not CoreCloneMethod.Clone and not CoreCloneMethod.Heal)
            throw new ArgumentException($"Only Clone or Heal is accepted for initializing a repair layer. {nameof(CoreCloneMethod)}: {argMethod}");

        return Create(argImage, argVariant, argLayerName, argMethod, argGlobalBus);
    }

    private static CoreLocalAdjustmentsLayer Create(
        ICoreImage argImage,
        ICoreVariant argVariant,
        string? argLayerName,
        CoreCloneMethod argMethod = CoreCloneMethod.None,
        IMessageBus? argGlobalBus = null)
    {
        var mask = LocalAdjustmentsMask.CreateMaskCompatibleWithImage(argImage, argMethod, null, nameof(Create));

        // The layer shares the variant's undo manager; the cast throws if the variant does not
        // implement IUndo.
        var undoManager = ((IUndo)argVariant).UndoManager;
        CoreLocalAdjustmentsLayer newLayer;
        // Without a name the layer gets no property set; with one, a fresh set holding only Name
        // is passed.
        if (argLayerName is null)
        {
            newLayer = CreateByMask(mask, undoManager);
        }
        else
        {
            var props = new PropertySet();
            props.SetValue("Name", argLayerName);
            newLayer = CreateWithProperties(mask, props, undoManager);
        }

        newLayer.ParentVariant = argVariant;
        using (undoManager.NoUndoScope())
        {
            // Both the adjustment and the repair property keys are reset whatever the method,
            // inside a no-undo scope that the using block closes even if a reset throws.
            argVariant.ResetLocalAdjustmentsLayerToDefaults(LocalAdjustmentsSupport.AllAdjustmentLayerSupportedProperties.Keys, newLayer);
            argVariant.ResetLocalAdjustmentsLayerToDefaults(LocalAdjustmentsSupport.RepairLayerSupportedProperties.Keys, newLayer);
        }

        // The message carries the Method read from the new layer; with no bus nothing is posted.
        PostLayerCreatedMessage(argGlobalBus, newLayer.Method);

        return newLayer;
    }

    public static void PostLayerCreatedMessage(IMessageBus? argGlobalBus, CoreCloneMethod argMethod)
    {
        argGlobalBus?.Post(new LayerCreatedMessage(argMethod));
    }
}
