/*
 * Defines the types used to report a backup queue's progress: a state enum, an immutable
 * per-document status snapshot and a delegate that receives it.
 */
using System;

namespace ALLATO.Core.NextCaptureBackup
{
	public class BackupQueueStatus
	{
		public BackupQueueStatus()
		{
		}

		public delegate void QueueChanged(QueueStatus argStatus);

		public enum QueueState
		{
			Starting,
			Started,
			Paused,
			Pausing
		}

		/// <summary>
		/// Immutable snapshot; every field is set once in the constructor.
		/// </summary>
		public struct QueueStatus
		{
#pragma warning disable SA1307, SA1311
			public readonly Guid DocumentId;
			public readonly int ProcessedItems;
			public readonly int MaxCount;
			public readonly BackupQueueStatus.QueueState QueueState;
			public readonly bool IsValid;
#pragma warning restore SA1307, SA1311

			public QueueStatus(Guid argDocumentId, int argNewCurrent, int argNewMax, BackupQueueStatus.QueueState argQueueState, bool argIsValid)
			{
#pragma warning disable SA1312 // Variable names should begin with lower-case letter
				this.DocumentId = argDocumentId;
#pragma warning restore SA1312 // Variable names should begin with lower-case letter
				// argNewCurrent becomes ProcessedItems and argNewMax becomes MaxCount.
				this.ProcessedItems = argNewCurrent;
				this.MaxCount = argNewMax;
				this.QueueState = argQueueState;
				this.IsValid = argIsValid;
			}
		}
	}
}
