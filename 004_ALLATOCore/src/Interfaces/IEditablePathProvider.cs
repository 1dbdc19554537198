/*
 * Extends a path provider with edits: each Can method tests a change before it is made, and the
 * Make and Set methods return a bool result.
 */
namespace ALLATO.Core.Interfaces {
    public interface IEditablePathProvider : IPathProvider {
        bool CanChangePathTo(string argNewAbsoluteFileSystemPath);
        void ChangePathTo(string argNewAbsoluteFileSystemPath);
        bool MakeAbsolute();
        bool MakeRelativeIfPossible();
        bool MakeRelativeIfInsideDocumentFolder();
        bool SetPathType(PathType argType);
        bool CanSetPathType(PathType argNewType);
        bool CanChangePathType();
    }
}
