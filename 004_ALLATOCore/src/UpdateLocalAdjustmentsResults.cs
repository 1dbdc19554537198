using ImgCore;

namespace ALLATO.Core;

/// <summary>
/// The outcome of saving an image's local adjustment masks: the engine's result of writing them
/// and, for an image in an EIP package, whether the package took them.
/// </summary>
public readonly record struct UpdateLocalAdjustmentsResults(IC_Result Result, bool UpdateEipPackageResult);
