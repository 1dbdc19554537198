/*
 * Declares a read-only UUID string and a settable COSettings string.
 */
namespace ALLATO.Core.LocalSync.Interfaces
{
	public interface IImageSyncInfo
	{
		string UUID { get; }
		string COSettings { get; set; }
	}
}
