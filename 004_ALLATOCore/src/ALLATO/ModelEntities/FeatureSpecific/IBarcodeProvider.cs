namespace ALLATO.ModelEntities.FeatureSpecific
{
    /// <summary>
    /// Marks a document that keeps a barcode for its captures (read and set through
    /// IBarcodeProperty and IBarcodeSetter).
    /// </summary>
    public interface IBarcodeProvider
    {
    }
}
