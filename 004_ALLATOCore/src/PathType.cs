/*
 * Path kinds: Absolute is 0, Relative 1, None 2 and Unmodified 3. Every later name aliases
 * Absolute or Relative and compares equal to it.
 */
namespace ALLATO.Core {
   public enum PathType {
      Absolute,
      Relative,
      None,
      Unmodified,
      AbsoluteFileSystemPath = Absolute,
      FileSystemPath = Absolute,
      External = Absolute,
      Windows = Absolute,
      RelativeToDocument = Relative,
      RelativeDocumentPath = Relative,
      RelativeToCatalog = Relative,
      DocumentMember = Relative
   }
}
