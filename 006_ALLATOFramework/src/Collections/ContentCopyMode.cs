/*
 * Declares two copy modes: ReferenceCopy as 0 and AttemptToClone as 1.
 */
namespace ALLATO.Framework.Collections
{
	public enum ContentCopyMode
	{
		ReferenceCopy = 0,
		AttemptToClone = 1,
	}
}
