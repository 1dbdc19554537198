using System.Collections.Generic;

namespace ALLATO
{
    /// <summary>
    /// Which features the licence in force grants. No licence can be had here (the licence
    /// server is not reachable and no key is made), so none is in force and every licensed feature
    /// is off.
    /// </summary>
    public static class Caps
    {
        /// <summary>
        /// The features granted by the licence in force; empty while there is none.
        /// </summary>
        private static readonly HashSet<Feature> s_licensedFeatures = new HashSet<Feature>();

        /// <summary>
        /// The file classifications (IC_ImageFileConfiguration values) the licence in force lets
        /// the user edit; empty while there is none.
        /// </summary>
        private static readonly HashSet<int> s_editableFileClassifications = new HashSet<int>();

        public static bool Has(Feature argFeature)
        {
            return s_licensedFeatures.Contains(argFeature);
        }

        public static bool IsEditableImageType(int argFileClassificationMask, string argCameraMake)
        {
            return s_editableFileClassifications.Contains(argFileClassificationMask);
        }
    }
}
