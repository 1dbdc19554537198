namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Unsharp mask method.
    /// </summary>
    public enum UsmMethod
    {
    }
}
