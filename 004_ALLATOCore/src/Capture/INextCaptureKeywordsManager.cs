// Missing part: the keyword side of the next capture settings that NextCaptureManager implements, written from
// its keyword members.
using System.Collections.Generic;
using ALLATO.Core.Keyword;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Capture
{
	public interface INextCaptureKeywordsManager
	{
		IReadOnlyList<IKeyword> GetKeywords();

		void SetKeywords([NotNull] IReadOnlyList<IKeyword> argKeywords);
	}
}
