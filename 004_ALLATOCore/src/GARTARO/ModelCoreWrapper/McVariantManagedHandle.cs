namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A copy of a variant's settings as the model engine keeps them, handed between the variant,
    /// its undo actions, its layer collections and sync. Callers keep it and hand it back; the
    /// settings it carries (layers, local adjustments, retouching) come with the variant's settings
    /// classes that fill and read it.
    /// </summary>
    public sealed class McVariantManagedHandle
    {
    }
}
