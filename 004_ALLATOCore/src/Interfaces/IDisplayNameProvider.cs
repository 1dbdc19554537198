namespace ALLATO.Core.Interfaces {
    /// <summary>
    /// Something shown to the user under a name.
    /// </summary>
    public interface IDisplayNameProvider {
        string DisplayName { get; }
    }
}
