namespace ALLATO.Core.Interfaces {
    /// <summary>
    /// A path that can be changed and that reports whether it is online and read-only.
    /// </summary>
    public interface IEditableObservablePathProvider : IEditablePathProvider, IObservablePathProvider {
    }
}
