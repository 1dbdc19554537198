namespace ALLATO.Core.ModelEntities.Internals.Document
{
    /// <summary>
    /// Evaluates whether the file at the given path can be handled.
    /// </summary>
    /// <param name="argPath">Path of the file to evaluate</param>
    /// <param name="argFileClassification">Classification of the file</param>
    /// <returns>True if the file can be handled</returns>
    public delegate bool CanHandle(string argPath, out uint argFileClassification);
}
