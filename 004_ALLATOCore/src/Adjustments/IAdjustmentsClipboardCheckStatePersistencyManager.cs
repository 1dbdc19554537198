/*
 * Exposes the last check marks as a string set that is annotated as never null.
 */
using System.Collections.Generic;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Adjustments
{
	public interface IAdjustmentsClipboardCheckStatePersistencyManager
	{
		[NotNull]
		HashSet<string> GetLastCheckMarks();
	}
}
