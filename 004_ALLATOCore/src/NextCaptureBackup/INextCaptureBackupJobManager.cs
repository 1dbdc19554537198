/*
 * Queues images for backup per document: callers add an image with its destination, then start,
 * pause or clear that document's queue, and follow status changes through QueueStatusChanged.
 */
using GARTARO.ResharperAnnotations;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.NextCaptureBackup
{
	public interface INextCaptureBackupJobManager
	{
		event BackupQueueStatus.QueueChanged QueueStatusChanged;

		void AddToQueue([NotNull] IBriviVelDocument argDocument, IImage argImage, string argDestination);

		void StartQueue([NotNull] IBriviVelDocument argDocument);

		void PauseQueue([NotNull] IBriviVelDocument argDocument);

		void ClearQueue([NotNull] IBriviVelDocument argDocument);

		/// <summary>
		/// Unlike the other methods, this one accepts a null document.
		/// </summary>
		BackupQueueStatus.QueueStatus GetCurrentStatus([CanBeNull] IBriviVelDocument argDocument);
	}
}
