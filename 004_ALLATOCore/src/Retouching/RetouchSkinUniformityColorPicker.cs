/*
 * Stores a picked skin tone uniformity chroma on whichever retouching target the manager selects
 * for a variant, then reports the pick to analytics with a flag that describes where it landed.
 */
using ALLATO.Common;
using ALLATO.Framework.UserAnalytics;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Retouching;

public sealed class RetouchSkinUniformityColorPicker
{
	private RetouchingManager m_retouchingManager;
	private readonly IUserAnalyticsMonitor m_userAnalyticsMonitor;

	public RetouchSkinUniformityColorPicker(RetouchingManager argRetouchingManager, IUserAnalyticsMonitor? argUserAnalyticsMonitor = null)
	{
		m_retouchingManager = argRetouchingManager;
		m_userAnalyticsMonitor = argUserAnalyticsMonitor ?? new UserAnalyticsMonitorInstance();
	}

	public void ApplyPickedColor(ICoreVariant argVariant, ColorRGB argColor)
	{
		if (argVariant == null)
		{
			return;
		}

		// Set the selected skin tone color value on the resolved retouching target.
		m_retouchingManager.SetValueOnSelectedTarget(nameof(CoreRetouchingLayer.AllSkinToneUniformityChroma), argColor, argVariant);

		var skinToneValueTarget = m_retouchingManager.ResolveValueTarget(argVariant);
		// If no target resolves, the value has already been set but nothing is reported.
		if (skinToneValueTarget == null)
		{
			return;
		}

		// True when the variant has at most one retouching layer (a null collection counts as
		// zero) or when the resolved target is itself a layer; with three layers and the variant
		// as the target, it is false.
		var appliedTargetIsAllMasks = (argVariant.RetouchingLayers?.Count ?? 0) <= 1 ||
									  skinToneValueTarget is ICoreRetouchingLayer;
		RetouchingAnalyticsReporter.ReportSkinTonePicked(m_userAnalyticsMonitor, appliedTargetIsAllMasks);
	}
}
