/*
 * Sets how metadata reaches the next capture: a settings selector that must not be null, an
 * optional source variant, a flag for a separate tool, and a step factory.
 */
using ALLATO.ImageCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Capture.NextCaptureSettings
{
	public interface INextCaptureSettingsMetadata
	{
		bool NextCaptureMetadataInSeparateTool { get; }

		IStepFactory GetMetadataStepCreator();

		void SetMetadataSelector([NotNull] ISettingsSelector argMetadataSelector);

		void SetMetadataSourceVariant([CanBeNull] ICoreVariant argSourceVariant);
	}
}
