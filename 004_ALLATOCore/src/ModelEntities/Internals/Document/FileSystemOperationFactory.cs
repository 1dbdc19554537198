/*
 * Builds file-system operation descriptors for moving, copying or deleting a file. A source whose
 * extension is ".xmp" in any letter case gets the XMP variant, which also carries the keep-copy
 * flag; every other source gets the plain variant, and that flag is dropped. Both variants share
 * one constructor that marks deletes as ignorable and clears their destination.
 */
using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities.Internals.Document;

public class FileSystemOperationFactory : IFileSystemOperationFactory
{
	public IFileSystemAtomicOperation CreateSimpleFileSystemOperation(string argSrc, string argDst, bool argCanBeIgnored, bool argIsDeleting, bool argKeepCopyInSourceDirectory = false)
	{
		// ToLower lets ".XMP" and ".Xmp" match as well.
		if (Path.GetExtension(argSrc).ToLower().Equals(".xmp"))
		{
			return new SimpeFileSystemXmpOperation(argSrc, argDst, argCanBeIgnored, argIsDeleting, argKeepCopyInSourceDirectory);
		}
		return new SimpleFileSystemOperation(argSrc, argDst, argCanBeIgnored, argIsDeleting);
	}

	private class SimpleFileSystemOperation : IFileSystemAtomicOperation
	{
		public string SourceFullPath { get; private set; }

		public string DestinationFullPath { get; private set; }

		public bool CanBeIgnored { get; private set; }

		public bool ForceReplaceOnNameConflict { get; }

		public bool Skip { get; }

		internal SimpleFileSystemOperation(string src, string dst, bool canBeIgnored, bool isDeleting)
		{
			SourceFullPath = src;
			DestinationFullPath = dst;
			CanBeIgnored = canBeIgnored;
			// A delete has no destination, and it is always ignorable, whatever argCanBeIgnored
			// says.
			if (isDeleting)
			{
				CanBeIgnored = true;
				DestinationFullPath = null;
			}
		}
	}

	private class SimpeFileSystemXmpOperation : SimpleFileSystemOperation, IFileSystemXmpAtomicOperation, IFileSystemAtomicOperation
	{
		public bool KeepCopyInSourceDirectory { get; }

		internal SimpeFileSystemXmpOperation(string src, string dst, bool canBeIgnored, bool isDeleting, bool keepCopyInSourceDirectory)
			: base(src, dst, canBeIgnored, isDeleting)
		{
			KeepCopyInSourceDirectory = keepCopyInSourceDirectory;
		}
	}
}
