namespace ALLATO.Core.Interfaces
{
  #region Using Directives

  using ALLATO.Core.DestinationProcessing;
  using ALLATO.Core.ModelEntities;

  #endregion

  /// <summary>
  /// Defines what information is avaliable while performing image processing.
  /// </summary>
  public interface IProcessingSettings
  {
    /// <summary>
    /// Gets selected destination.
    /// </summary>
    IDestinationProcessingSettings SelectedDestination { get; }

    /// <summary>
    /// Gets proofing mode.
    /// </summary>
    Proofing ProofingMode { get; }

    /// <summary>
    /// Gets variant involved in current processing.
    /// Adjustments for this variant will get overrided by the edited ones in the proof.
    /// </summary>
    ICoreVariant Variant { get; }

    /// <summary>
    /// Gets document in wich the processing is going on .
    /// </summary>
    IBriviVelDocument Document { get; }
  }
}
