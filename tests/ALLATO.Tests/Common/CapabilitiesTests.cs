/*
 * Checks that a CapabilitiesProvider made with no licence reports AdvancedRecipe and
 * RecipeWatermark as off and image type 0 from "Camera" as not editable.
 */
using ALLATO.Core;
using Xunit;

namespace ALLATO.Tests.Common
{
    public class CapabilitiesTests
    {
        [Fact]
        public void WithoutALicenceNoLicensedFeatureIsOn()
        {
            ICapabilities capabilities = new CapabilitiesProvider();

            Assert.False(capabilities.HasFeature(Feature.AdvancedRecipe));
            Assert.False(capabilities.HasFeature(Feature.RecipeWatermark));
            Assert.False(capabilities.IsEditableImageType(0, "Camera"));
        }
    }
}
