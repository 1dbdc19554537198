/*
 * Uses the try pattern: when it returns false, the out step may be null.
 */
using System.Diagnostics.CodeAnalysis;

namespace ALLATO.Core.Capture.NextCaptureSettings
{
	public interface IStepFactory
	{
		bool TryCreate([MaybeNullWhen(false)] out IVariantSettingsApplierStep argStep);
	}
}
