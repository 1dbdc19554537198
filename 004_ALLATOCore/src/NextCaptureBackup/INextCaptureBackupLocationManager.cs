/*
 * Exposes one read-only string, the full backup location.
 */
namespace ALLATO.Core.NextCaptureBackup
{
	public interface INextCaptureBackupLocationManager
	{
		string FullBackupLocation { get; }
	}
}
