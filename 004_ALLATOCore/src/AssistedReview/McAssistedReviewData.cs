using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.AssistedReview;

/// <summary>
/// Aggregates the MC native state-data of the assisted review.
/// </summary>
public readonly struct McAssistedReviewData(
    McAssistedReviewEyesState? argEyesState,
    McAssistedReviewEyesFocus? argEyesFocus,
    McAssistedReviewExposure? argExposure)
{
    /// <summary> The eyes state. </summary>
    public McAssistedReviewEyesState? EyesState { get; } = argEyesState;

    /// <summary> The eye focus. </summary>
    public McAssistedReviewEyesFocus? EyesFocus { get; } = argEyesFocus;

    /// <summary> The exposure. </summary>
    public McAssistedReviewExposure? Exposure { get; } = argExposure;

    /// <summary>
    /// Property that indicates whether no issues were detected. This is determined by checking
    /// if all the required fields are present and the data is correct.
    /// </summary>
    public bool HasNoIssuesDetected
    {
        get
        {
            // Null and CannotDetermine still count as acceptable here; only exposure Poor fails
            // outright.
            bool eyesStateDefined = EyesState is null or McAssistedReviewEyesState.Closed or McAssistedReviewEyesState.Open
                    or McAssistedReviewEyesState.CannotDetermine,
                eyesFocusDefined = EyesFocus is null or McAssistedReviewEyesFocus.Closed or McAssistedReviewEyesFocus.Open
                    or McAssistedReviewEyesFocus.CannotDetermine,
                exposureDefined = Exposure is not McAssistedReviewExposure.Poor;

            // At least one firm result is also needed: eyes Open or Closed in either field, or,
            // when both eye fields are null, a non-null exposure. For example, EyesState
            // CannotDetermine with EyesFocus null and exposure Good gives false, since nothing
            // firm was found about the eyes.
            return eyesStateDefined && eyesFocusDefined && exposureDefined
                   && (EyesState is McAssistedReviewEyesState.Open or McAssistedReviewEyesState.Closed
                       || EyesFocus is McAssistedReviewEyesFocus.Open or McAssistedReviewEyesFocus.Closed
                       || ((EyesState is null && EyesFocus is null) && Exposure is not null));
        }
    }

    /// <summary>
    /// Property to show the eyes state "Can't tell" with respect to the preferences.
    /// </summary>
    public bool ShowEyesStateCantTell => EyesState == McAssistedReviewEyesState.CannotDetermine
                                         && !HasNoIssuesDetected;

    /// <summary>
    /// Property to show the eyes focus "Can't tell" with respect to the preferences.
    /// </summary>
    public bool ShowEyesFocusCantTell => EyesFocus == McAssistedReviewEyesFocus.CannotDetermine
                                         && !HasNoIssuesDetected;
}
