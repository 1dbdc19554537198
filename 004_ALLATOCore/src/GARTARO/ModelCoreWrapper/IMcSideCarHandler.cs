namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Finds, loads and stores the side cars (LCC and ICC profiles) of an image for the model.
    /// </summary>
    public interface IMcSideCarHandler
    {
        string RegisterPersistableID(McBuffer argBuffer, string argDisplayName);

        string GetDisplayNameForLocalSideCar(string argSideCarPersistableId);

        string GetDisplayNameForBundledSideCar(string argSideCarPersistableId);

        bool TryWriteToUndoLocation(string argDir, string argName, McBuffer argBuffer);

        bool TryLoadFromUndoLocation(string argDir, string argName, out McBuffer argBuffer);

        bool TryLoadFromSideCar(McSideCarID argId, out McBuffer argBuffer);

        bool TryLoadFromBundledSideCar(McSideCarID argId, out McBuffer argPath);
    }
}
