/*
 * Turns a path into file info; the result may be null.
 */
using ALLATO.FileSystem;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
	internal interface IFileInfoProvider
	{
		[CanBeNull]
		IFileInfo GetFileInfo(string argPath);
	}
}
