/*
 * Playable sounds: camera connected and camera disconnected, with implicit values.
 */
namespace ALLATO.Core.Sounds
{
	public enum COSound
	{
		CameraConnected,
		CameraDisconnected
	}
}
