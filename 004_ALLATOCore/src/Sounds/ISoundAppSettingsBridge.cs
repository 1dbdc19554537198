namespace ALLATO.Core.Sounds
{
	/// <summary>
	/// Read-only sound settings that are read from the application settings.
	/// </summary>
	public interface ISoundAppSettingsBridge
	{
		/// <summary>
		/// Get the value for applicationSettings/SlipstreamSettings/NotifyCameraConnected
		/// </summary>
		bool SoundNotifyWhenCameraConnected { get; }

		/// <summary>
		/// Get the value for applicationSettings/SlipstreamSettings/NotifyCameraDisconnected
		/// </summary>
		bool SoundNotifyWhenCameraDisconnected { get; }
	}
}
