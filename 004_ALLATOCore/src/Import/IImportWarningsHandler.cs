namespace ALLATO.Core.Import
{
    /// <summary>
    /// Asks whether import may overwrite an existing file.
    /// </summary>
    public interface IImportWarningsHandler
    {
        /// <summary>
        /// Is called when import process is going to overwrite file <paramref name="argPath"/>
        /// </summary>
        /// <param name="argPath">A full path to file that ws changed</param>
        /// <returns>
        /// True, if overwriting allowed and overwrite should be done.
        /// </returns>
        bool OverwriteWarning(string argPath);
    }
}
