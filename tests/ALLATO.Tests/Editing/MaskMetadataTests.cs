/*
 * Creates a 64 by 48 mask through the native engine and wraps its handle. It stores a GUID and two
 * named values of different types on the mask and reads all three back; a key never set reads as
 * false.
 */
using ALLATO.Core.LocalAdjustments.Mask;
using ImgCore;
using Xunit;

namespace ALLATO.Tests.Editing;

public class MaskMetadataTests
{
    [Fact]
    public void MaskKeepsItsGuidBesideItsOtherMetadata()
    {
        Assert.Equal(IC_Result.resOK, ImgCoreDll.IC_MaskCreate(64, 48, out IntPtr native));
        var mask = LocalAdjustmentsMaskHandle.FromHandle(native, true);
        var guid = Guid.NewGuid();

        Assert.True(LocalAdjustmentsMaskHandleMetadataHelper.SetGuidInfo(mask, guid));
        Assert.True(LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(mask, "SubmaskName", "Sky"));
        Assert.True(LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(mask, "SelectedSubmaskIndex", 2));

        Assert.True(LocalAdjustmentsMaskHandleMetadataHelper.TryGetGuidInfo(mask, out Guid readGuid));
        Assert.Equal(guid, readGuid);
        Assert.True(LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(mask, "SubmaskName", out string name));
        Assert.Equal("Sky", name);
        // Values are read back with the type they were stored with, a string and an int.
        Assert.True(LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(mask, "SelectedSubmaskIndex", out int index));
        Assert.Equal(2, index);
        // MaskGenerator was never set, so the lookup fails rather than giving a default.
        Assert.False(LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(mask, "MaskGenerator", out int _));
    }
}
