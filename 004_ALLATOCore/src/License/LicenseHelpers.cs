/*
 * Static licensing helpers that normalize and dash-format product keys, sort integer key types
 * into beta, trial, subscription or perpetual groups, map activation results and license states to
 * messages or yes/no answers, check e-mail strings and read machine names. The methods hold no
 * state besides the compiled e-mail regex. GetTypeDisplayName alone builds on the others, testing
 * IsBeta, IsTrial and IsSubscriptionForUsers in that order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using ALLATO.Framework;
using ALLATO.Localization;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.License;
    using I18N = ALLATO.Localization.I18N;


public static class LicenseHelpers
{
    [NotNull]
    private static readonly Regex s_validEmail = new(@".*?@.*?\..*?");

    public static bool IsBeta(int argKeyType)
    {
        var betaKeys = new List<int> { 24, 32, 33 };
        return betaKeys.Contains(argKeyType);
    }

    [NotNull]
    public static string CleanupProductKey(string argInputKey)
    {
        if (argInputKey == null)
            return string.Empty;

        // Upper-casing first lets the A-Z class keep letters typed in lower case, so "ab12-cd34
        // ef" becomes "AB12CD34EF"; \d in .NET also keeps non-ASCII Unicode digits.
        argInputKey = argInputKey.ToUpperInvariant();

        var pattern = new Regex("[^A-Z\\d]");
        return pattern.Replace(argInputKey, string.Empty);
    }

    [NotNull]
    public static string GetProductKeyWithDashes(string argInputKey)
    {
        if (argInputKey == null)
            return string.Empty;

        // Only an undashed key of exactly 16 characters is reformatted, e.g. "ABCD1234EFGH5678"
        // becomes "ABCD-1234-EFGH-5678"; other input, or 16 characters that are not all word
        // characters, comes back unchanged.
        if (argInputKey.Length != 16 || argInputKey.Contains('-'))
            return argInputKey;

        var outputKey = Regex.Replace(argInputKey, "(\\w{4})(\\w{4})(\\w{4})(\\w{4})", "$1-$2-$3-$4");

        return outputKey;
    }

    public static string GetActivationErrorMessageFromResult(ActivationResult argError)
    {
        switch (argError)
        {
            case ActivationResult.ExceededActivationLimit:
                return Localize.IDENTITY_ACTIVATION_LIMIT_EXCEEDED;

            case ActivationResult.IncorrectActivationProfile:
                return Localize.IDENTITY_INCORRECT_ACTIVATION_PROFILE;

            case ActivationResult.ExceededUpgradeLimit:
                return Localize.IDENTITY_UPGRADE_LIMIT_EXCEEDED;

            // InvalidKey and DisabledKey share one message; any result not listed here falls to
            // the generic try-again text.
            case ActivationResult.InvalidKey: 
            case ActivationResult.DisabledKey:
                return Localize.IDENTITY_CODE_DISABLED;

            case ActivationResult.TrialAlreadyUsed:
                return Localize.IDENTITY_TRIAL_ALREADY_USED;

            case ActivationResult.InvalidLicenseCodeForProfile:
                return Localize.IDENTITY_INVALID_CODE;

            default:
                return Localize.IDENTITY_ERROR_TRY_AGAIN_LATER;
        }
    }

    public static bool IsValidLicenseState(LicenseState argState)
    {
        return argState == LicenseState.Ok || argState == LicenseState.SubscriptionOk;
    }

    public static bool ValidateEmailAddress(string argEmail)
    {
        return (argEmail != null && s_validEmail.IsMatch(argEmail));
    }

    public static string GetComputerName
    {
        get
        {
            // Any exception is logged as a licensing warning and turned into an empty string, so
            // callers get an empty name instead of a throw.
            try
            {
                return Environment.MachineName;
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.Licensing, "GetComputerName throws exception: " + ex.Message);
                return string.Empty;
            }
        }
    }

    public static string GetHostname
    {
        get
        {
            // Same pattern as GetComputerName but through DNS; an empty string means the lookup
            // threw.
            try
            {
                return Dns.GetHostName();
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.Licensing, "GetHostname throws exception: " + ex.Message);
                return string.Empty;
            }
        }
    }

    public static bool IsSubscriptionLicense(LicenseState argState)
    {
        return argState == LicenseState.SubscriptionOk || argState == LicenseState.SubscriptionInvalid;
    }

    public static bool IsSubscriptionForUsers(int argKeyType)
    {
        var subsKeys = new List<int> { 16, 18, 19, 21, 23, 22, 30, 31, 34, 36};
        return subsKeys.Contains(argKeyType);
    }

    public static bool IsTrial(int argKeyType)
    {
        var trialKeys = new List<int> { 26, 27, 28, 29 };
        return trialKeys.Contains(argKeyType);
    }

    public static string GetTypeDisplayName(int argKeyType)
    {
        // The three key lists share no value, so the order of tests does not change the result;
        // any other value, including 0 or a negative, is shown as perpetual, e.g. 26 gives TRIAL
        // and 17 gives PERPETUAL.
        if (IsBeta(argKeyType))
        {
            return I18N.BETA;
        }
        else if (IsTrial(argKeyType))
        {
            return I18N.TRIAL;
        }
        else if (IsSubscriptionForUsers(argKeyType))
        {
            return I18N.SUBSCRIPTION;
        }
        else
        {
            return I18N.PERPETUAL;
        }
    }

    public static string SubscriptionErrorOnlineRequired
    {
        get { return I18N.SUBSCRIPTION_ERROR_ONLINE_REQUIRED; }
    }

    public static string SubscriptionWarningOnlineRequired
    {
        get { return I18N.SUBSCRIPTION_WARNING_ONLINE_REQUIRED; }
    }

    public static string SubscriptionCountdownDaysOnlineRequired
    {
        // Reads from Localize, while the two properties above read from I18N.
        get { return Localize.ONLINE_REQUIRED_WARNING; }
    }
}
