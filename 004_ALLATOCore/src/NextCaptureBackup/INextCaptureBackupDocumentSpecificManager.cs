/*
 * Declares per-document backup settings: a destination string and an enabled flag, with
 * property-change notification and explicit disposal.
 */
using System.ComponentModel;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.NextCaptureBackup
{
	public interface INextCaptureBackupDocumentSpecificManager : INotifyPropertyChanged
	{
		string Destination { get; set; }

		bool BackupNextCaptureEnabled { get; set; }

		IBriviVelDocument Document { get; }

		void Dispose();
	}
}
