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
            ImageCountry = argIptcImageCountry;
            ImageState = argIptcImageState;
            ImageCity = argIptcImageCity;
            ImageLocation = argIptcImageLocation;
            McAssistedReviewData = argMcAssistedReviewData;
        }

        public string ImageCountry { get; }

        public string ImageState { get; }

        public string ImageCity { get; }

        public string ImageLocation { get; }

        public McAssistedReviewData McAssistedReviewData { get; }
    }
}
