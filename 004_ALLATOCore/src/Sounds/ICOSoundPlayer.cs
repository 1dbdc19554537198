
/*
 * Plays a given COSound, the only member of this player.
 */
namespace ALLATO.Core.Sounds
{
	public interface ICOSoundPlayer
	{
		void Play(COSound argSound);
	}
}
