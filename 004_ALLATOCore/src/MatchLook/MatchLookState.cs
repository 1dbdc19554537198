using ImgCore;
using ALLATO.ImageCoreWrapper.Automation.Similarity;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core.MatchLook
{
    /// <summary>
    /// Holds all the state for a Match Look tool to restore.
    /// </summary>
    public class MatchLookState
    {
        /// <summary>
        /// Looks saved in this state
        /// </summary>
        public IReadOnlyList<SavedLook> Looks { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="argLooks">Looks that were saved in this state</param>
        public MatchLookState(IEnumerable<SavedLook> argLooks)
        {
            // ToArray enumerates the source once and copies it. Later changes to the source
            // sequence do not reach Looks, and a lazy query runs only here.
            Looks = argLooks.ToArray();
        }

        /// <summary>
        /// Holds individual look information
        /// </summary>
        /// <param name="Look">Look</param>
        /// <param name="SimilarityDescriptor">Desciptor</param>
        /// <param name="Thumbnail">Thumbnail</param>
        public record SavedLook(IC_Look Look, ImageDescriptor SimilarityDescriptor, ImageCoreBitmap? Thumbnail);
    }
}
