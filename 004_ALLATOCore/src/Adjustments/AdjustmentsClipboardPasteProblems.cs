/*
 * Immutable paste-problem records that pair a problem type with an image name; the engine variant
 * also keeps the affected core variant.
 */
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments
{
    public class EntryPasteProblem : IEntryPasteProblem
    {
        public PasteProblemType ProblemType { get; }

        public string ImageName { get; }

        public EntryPasteProblem(PasteProblemType argType, string argImageName)
        {
            ProblemType = argType;
            ImageName = argImageName;
        }
    }

    public class EntryPasteEngineProblem : EntryPasteProblem
    {
        public readonly ICoreVariant CoreVariant;

        /// <summary>
        /// Always reports EngineUpgradeNeeded, so callers supply only the variant and the image
        /// name.
        /// </summary>
        public EntryPasteEngineProblem(ICoreVariant argCoreVariant, string argImageName) 
            : base(PasteProblemType.EngineUpgradeNeeded, argImageName)
        {
            CoreVariant = argCoreVariant;
        }
    }
}
