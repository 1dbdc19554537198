namespace ALLATO.ImageCoreWrapper.MultiImaging;

/// <summary>
/// What the user chose for an HDR merge.
/// </summary>
public class HdrMergeSettings
{
    /// <summary>
    /// Auto adjust the merged image's variant once it is in the document.
    /// </summary>
    public bool AutoAdjustOnArrival { get; set; }
}
