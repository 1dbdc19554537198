/*
 * The first test sets a blemish removal amount through a retouching manager on a temporary JPEG's
 * variant. With no faces found, it expects the value on the variant itself, no retouching layers
 * and one proxy request. The second test round-trips a stored retouching layer through the binary
 * serializer and expects a mask type mapped to null to survive.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Retouching;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

/// <summary>
/// Tests in the same xUnit collection do not run in parallel with each other, which keeps them from
/// using the image engine at once.
/// </summary>
[Collection("Image engine")]
public class RetouchingManagerTests
{
    /// <summary>
    /// Stands in for the proxy step, always reporting success and counting how often it is asked.
    /// </summary>
    private sealed class ProxyHelper : IVariantProcessHelper
    {
        public int Calls;
        public bool CreateProxyForVariantIfNeeded(ICoreVariant argVariant) { Calls++; return true; }
    }

    [Fact]
    public void ARetouchingValueOnAVariantWithoutFacesGoesOnTheVariant()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Retouch." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(400, 300)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);

            // The program starts the image engine at start; the mask creator takes the image as its source.
            ALLATO.Common.ImageCore.ImageCore.StaticInit();
            var proxies = new ProxyHelper();
            // Work is run at once on the calling thread, and the last callback does nothing.
            var manager = new RetouchingManager(null!, proxies, (work, variant) => work(), _ => { });

            // The stand-in's face detection finds no face: a mask creator with no faces, no layers, so the value
            // goes on the variant itself; the creator is cached for the variant (one proxy request).
            manager.SetValueOnSelectedTarget(nameof(ICoreVariant.BlemishRemovalAmount), 40f, v);
            Assert.Equal(40f, v.BlemishRemovalAmount);
            Assert.Empty(v.RetouchingLayers);
            Assert.Same(v, manager.ResolveValueTarget(v));
            Assert.Empty(manager.GetMaskCreator(v)!.EnumerateFaces());
            // Setting the value, resolving the target and getting the mask creator together made
            // one proxy request, so the creator was reused.
            Assert.Equal(1, proxies.Calls);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void AStoredLayerWithoutSomeMaskTypesKeepsTheMasksItHas()
    {
        var stored = new SerializableCoreRetouchingLayer(new ALLATO.ModelEntities.PropertySet().GetValues(),
            new Dictionary<ImgCore.IC_RetouchingMaskType, ALLATO.Core.LocalAdjustments.LocalAdjustmentsMask?> { [ImgCore.IC_RetouchingMaskType.DarkCirclesReduction] = null });
        var serializer = new ALLATO.Core.LocalAdjustments.Serialization.GenericBinarySerializer<SerializableCoreRetouchingLayer>();

        // The layer is written and read back, and the null mask entry must keep its key.
        var read = serializer.DeserializeCanThrow(serializer.SerializeCanThrow(stored));

        Assert.True(read.Masks.ContainsKey(ImgCore.IC_RetouchingMaskType.DarkCirclesReduction));
    }
}
