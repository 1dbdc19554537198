/*
 * Defines the completion callback, which receives the overall result, the outcome of each atomic
 * operation, and an object tag.
 */
using System.Collections.Generic;
using ALLATO.FileSystem;

namespace ALLATO.Core
{
	public delegate void PostFileOperationHandler(bool result, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>> atomicResults, object tag);
}
