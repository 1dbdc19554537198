namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Flip of the canvas.
    /// </summary>
    public enum CanvasFlip
    {
        Normal
    }
}
