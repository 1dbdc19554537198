namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using System;
  using ALLATO.Common.ColorProfiles;
  using ALLATO.Core.DestinationProcessing;
  using ALLATO.Core.ModelEntities;
  using GARTARO.ResharperAnnotations;

  #endregion

  /// <summary>
  /// Defines object that provides information and management related to available
  /// color profiles.
  /// </summary>
  public interface IColorProfileManager
  {
    /// <summary>
    /// Event fired after the proof profile has been set/changed.
    /// </summary>
    event EventHandler ProofProfileChanged;

    /// <summary>
    /// Gets the proof profile. Checks first the custom assignment, then the destination dps
    /// and last the tied-to-destination profile.
    /// </summary>
    OutputColorProfile RealProofProfile { get; }

    /// <summary>
    /// Gets destination dps to be used while generating process recipe proof images.
    /// If the process source has its own destinationDps than it will be returned, otherwise
    /// default active destinationDps will be returned.
    /// </summary>
    /// <param name="argProcessSettings">Process settings.</param>
    /// <returns>Returns destination to be used while generating process recipe proof.</returns>
    [CanBeNull]
    IDestinationProcessingSettings GetDestinationUsedForRecipeProofing(IProcessingSettings argProcessSettings);

    /// <summary>
    /// Gets proofing settings represents information used to perform color management
    /// for proofing.
    /// </summary>
    /// <param name="argDocument">Document.</param>
    /// <returns>Proofing info.</returns>
    [NotNull]
    ProofingSettings GetProofingSettings(IBriviVelDocument argDocument);

    /// <summary>
    /// Gets destination which color profile is tied to proof profile. Can return null if
    /// none output color profile is tied to proof profile.
    /// </summary>
    /// <returns>Destination which color profile is tied to proof profile.</returns>
    [CanBeNull]
    IDestinationProcessingSettings GetTiedDestination();

    /// <summary>
    /// Sets the proof profile.
    /// </summary>
    /// <param name="argProofProfile">Proof profile to set.</param>
    void SetProofProfile(OutputColorProfile argProofProfile);

    /// <summary>
    /// Sets the proof profile and tie it to destination.
    /// </summary>
    /// <param name="argDps">Destination dps to use color profile from.</param>
    void SetProofProfileTiedToDestination(IDestinationProcessingSettings argDps);
  }
}
