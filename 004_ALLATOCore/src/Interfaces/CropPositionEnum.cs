namespace ALLATO.Core.Interfaces
{
    /// <summary>
    /// The position a crop keeps when its size changes, as the crop view picks it. No code of these
    /// libraries names a value; the host's crop view supplies them.
    /// </summary>
    public enum CropPositionEnum
    {
    }
}
