using ALLATO.Core.Capture;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Keyword
{
    /// <summary>
    /// Factory for KeywordOperations
    /// </summary>
    public static class KeywordOperationsFactory
    {
        /// <summary>
        /// Creates a KeywordOperations object from a referenced INextCaptureManager
        /// </summary>
        /// <param name="argNextCaptureManager">The capture manager to use for KeywordOperations</param>
        public static KeywordOperations CreateFromManager([NotNull] INextCaptureManager argNextCaptureManager)
        {
            // Ancestors are derived by re-parsing the keyword's path, e.g. "a|b|c" yields a, b and
            // c as separate nodes.
            return new KeywordOperations(
                argNextCaptureManager.GetKeywords,
                argNextCaptureManager.SetKeywords,
                argNextCaptureManager.Clear,
                (k) => KeywordHelpers.GetKeywordFlattenedHierarchy(k.Path)
            );
        }
    }
}
