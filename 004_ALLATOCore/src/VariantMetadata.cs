using ALLATO.Core.AssistedReview;

namespace ALLATO.Core
{
    /// <summary>
    /// A snapshot of the metadata of a variant that the search filters read when a value changes:
    /// the IPTC image location fields and the assisted review values of its image.
    /// </summary>
    public sealed class VariantMetadata
    {
        public VariantMetadata(string argIptcImageCountry, string argIptcImageState, string argIptcImageCity, string argIptcImageLocation,
            McAssistedReviewData argMcAssistedReviewData)
        {
            IptcImageCountry = argIptcImageCountry;
            IptcImageState = argIptcImageState;
            IptcImageCity = argIptcImageCity;
            IptcImageLocation = argIptcImageLocation;
            McAssistedReviewData = argMcAssistedReviewData;
        }

        public string IptcImageCountry { get; }

        public string IptcImageState { get; }

        public string IptcImageCity { get; }

        public string IptcImageLocation { get; }

        public McAssistedReviewData McAssistedReviewData { get; }
    }
}
