namespace ALLATO.Core.Interfaces {
    /// <summary>
    ///     Observable Path provider is able to notify changes of <ref name="IsOnline"/> state.
    /// </summary>
    public interface IObservablePathProvider : IPathProvider {
        /// <summary>
        /// IsOnline can change while the provider is alive, as when a volume disconnects.
        /// </summary>
        bool IsOnline { get; }
        bool IsReadOnly { get; }
    }
}
