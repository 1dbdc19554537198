/*
 * Plays the Windows camera connect and disconnect sounds when the matching user setting is on.
 * Calls share one SoundPlayer under a lock, so setting SoundLocation and calling Play cannot
 * interleave across threads.
 */
using System;
using System.IO;
using System.Media;
using ALLATO.Framework;

namespace ALLATO.Core.Sounds
{
	public class COSoundPlayer : ICOSoundPlayer
	{
		/// <summary>
		/// Both paths are built once from the Windows folder; a missing file only shows up when
		/// Play fails.
		/// </summary>
		private static string s_systemMediaFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media");
		private static string c_cameraConnectedSoundPath = Path.Combine(s_systemMediaFolder, "Speech On.wav");
		private static string c_cameraDisconnectedSoundPath = Path.Combine(s_systemMediaFolder, "Speech Off.wav");

		private readonly ISoundAppSettingsBridge m_soundAppSettings;
		private readonly ILog m_logger;
		private readonly SoundPlayer m_soundPlayer;
		private readonly object m_lock = new object();

		public COSoundPlayer(ISoundAppSettingsBridge argSoundAppSettings, ILog argLogger)
		{
			m_soundAppSettings = argSoundAppSettings;
			m_logger = argLogger;
			m_soundPlayer = new SoundPlayer();
		}

		public void Play(COSound argSound)
		{
			lock (m_lock)
			{
				switch (argSound)
				{
					case COSound.CameraConnected:
						// When the setting is off the method returns before playing and leaves the
						// previous SoundLocation in place.
						if (m_soundAppSettings.SoundNotifyWhenCameraConnected)
							m_soundPlayer.SoundLocation = c_cameraConnectedSoundPath;
						else
							return;
						break;

					case COSound.CameraDisconnected:
						if (m_soundAppSettings.SoundNotifyWhenCameraDisconnected)
							m_soundPlayer.SoundLocation = c_cameraDisconnectedSoundPath;
						else
							return;
						break;

					default:
						m_logger.LogLineAndDebugFail("Missing sound implementation for: " + argSound);
						return;
				}

				try
				{
					// Load errors, such as a missing or invalid file, surface here and are logged
					// instead of thrown.
					m_soundPlayer.Play();
				}
				catch (Exception e)
				{
					m_logger.LogLineAndDebugFail("Could not play sound: " + m_soundPlayer.SoundLocation + " Message: " + e.Message);
				}
			}
		}
	}
}
