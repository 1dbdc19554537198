/*
 * Adapts an IFileSystem to IFileInfoProvider by passing each path straight to GetFile, so the
 * result may be null, as annotated.
 */
using System;
using ALLATO.FileSystem;
using ALLATO.FileSystem.CoreExtensions;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
	internal class FileInfoProvider : IFileInfoProvider
	{
		[NotNull]
		private readonly IFileSystem m_fileSystem;

		public FileInfoProvider(IFileSystem argFileSystem)
		{
			m_fileSystem = argFileSystem;
		}

		[CanBeNull]
		public IFileInfo GetFileInfo(String argPath)
		{
			return m_fileSystem.GetFile(argPath);
		}
	}
}
