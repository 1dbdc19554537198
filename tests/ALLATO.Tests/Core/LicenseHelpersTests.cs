/*
 * Checks the license helpers one call at a time. It covers product-key cleanup and dash
 * formatting, which license states count as valid, two activation results that share one message,
 * and the display names returned for the numeric key types. No call depends on another, so the
 * assertions can be reordered freely.
 */
using ALLATO.Core.License;
using ALLATO.Localization;
using Xunit;

namespace ALLATO.Tests.Core
{
    public class LicenseHelpersTests
    {
        [Fact]
        public void TypedKeyIsCleanedAndOnlyGrantedStatesAreValid()
        {
            // The input has spaces at both ends, a space between groups, a dash inside and lower
            // case, and it must come out as four upper-case groups of four joined by dashes.
            string key = LicenseHelpers.CleanupProductKey(" abcd-1234 efgh-5678 ");
            Assert.Equal("ABCD-1234-EFGH-5678", LicenseHelpers.GetProductKeyWithDashes(key));

            Assert.True(LicenseHelpers.IsValidLicenseState(LicenseState.Ok));
            Assert.True(LicenseHelpers.IsValidLicenseState(LicenseState.SubscriptionOk));
            Assert.False(LicenseHelpers.IsValidLicenseState(LicenseState.Unknown));
            Assert.False(LicenseHelpers.IsValidLicenseState(LicenseState.SubscriptionInvalid));

            Assert.Equal(LicenseHelpers.GetActivationErrorMessageFromResult(ActivationResult.ConnectionProblem),
                LicenseHelpers.GetActivationErrorMessageFromResult(ActivationResult.UnknownError));
        }

        [Fact]
        public void KeyTypeNamesFollowBetaTrialSubscriptionOrder()
        {
            Assert.Equal(I18N.BETA, LicenseHelpers.GetTypeDisplayName(24));
            Assert.Equal(I18N.TRIAL, LicenseHelpers.GetTypeDisplayName(27));
            Assert.Equal(I18N.SUBSCRIPTION, LicenseHelpers.GetTypeDisplayName(30));
            Assert.Equal(I18N.PERPETUAL, LicenseHelpers.GetTypeDisplayName(1));
            // A subscription state counts as a subscription license even when it is invalid, so
            // this check is kept apart from IsValidLicenseState.
            Assert.True(LicenseHelpers.IsSubscriptionLicense(LicenseState.SubscriptionInvalid));
        }
    }
}
