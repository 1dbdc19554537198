using GARTARO.ModelCoreWrapper;
using System.ComponentModel;

namespace ALLATO.Core.Sync.Interfaces
{
	public interface ISyncCoreAppSettingsBridge : INotifyPropertyChanged
	{
		/// <summary>
		/// Session Setting: applicationSettings/BriviVelSyncCoreSettings/DefaultProcessingEngineToUse
		/// Either:
		///		CoProcessingEngine.Automatic
		///		CoProcessingEngine.Neutral
		///		CoProcessingEngine.Contrast
		///		CoProcessingEngine.Saturated
		///		CoProcessingEngine.SaturatedLight
		///		CoProcessingEngine.Auto (legacy/deprecated. Same as Automatic)
		/// 
		/// Do not UseThreadPool. Critical for startup
		/// </summary>
		CoProcessingEngine DefaultProcessingEngineToUse { get; }

		/// <summary>
		/// Session Setting: applicationSettings/BriviVelSyncCoreSettings/DisableDefaultLensCorrection
		/// Do not UseThreadPool. Critical for startup
		/// </summary>
		bool DisableDefaultLensCorrection { get; }

		/// <summary>
		/// User Setting: applicationSettings/BriviVelVisionVisionSettings/IsSyncEnabled
		/// Do not UseThreadPool. Critical for startup
		/// </summary>
		bool IsCloudSyncEnabled { get; }

		/// <summary>
		/// Environment setting (in the installation.config file): `appSettings/CloudSyncFeatureFlag`
		/// Do not UseThreadPool. Critical for startup
		/// </summary>
		bool CloudSyncFeatureFlag { get; }

		/// <summary>
		/// Will restore the default settings defined in the C1Settings.designer.cs
		/// </summary>
		/// <remarks>
		/// This is only needed as a workaround to a bug found in Cloud Sync's settings.
		/// </remarks>
		/// <param name="propertyName">
		/// Either: CloudSyncFeatureFlag, CloudSyncUseProduction, IsCloudSyncEnabled, CloudSyncRemoveOriginalMessageSuppressed or DefaultProcessingEngineToUse.
		/// </param>
		void ResetToDefault(string propertyName);
	}
}
