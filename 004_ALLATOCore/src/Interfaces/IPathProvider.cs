namespace ALLATO.Core.Interfaces {
    /// <summary>
    /// One path exposed three ways: display, absolute and relative; RelativePath is relevant when
    /// PathType is Relative.
    /// </summary>
    public interface IPathProvider : IDisplayNameProvider {
        bool IsFolder { get; }
        string DisplayPath { get; }
        /// <summary>
        /// An unresolved path may still have a DisplayPath even when AbsoluteFileSystemPath cannot
        /// be determined.
        /// </summary>
        bool IsPathResolved { get; }
        string AbsoluteFileSystemPath { get; }
        string RelativePath { get; }
        /// <summary>
        ///     Gets the type of the path. Path can be ether relative or absolute.
        ///     Relative path is a path to a document that allows out-of-box behavior when document is moved in the system or
        ///     between the systems.
        /// </summary>
        /// <value>
        ///     The type of the path.
        /// </value>
        PathType PathType { get; }
        /// <summary>
        ///     Gets a value indicating whether this instance contains valid path and is resolvable.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        bool IsValidPath { get; }
    }
}
