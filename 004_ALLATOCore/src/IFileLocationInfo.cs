/*
 * Maps an image to its settings file, its profiles and its sidecar files. ICC and LCC profiles
 * each have a matching set of calls to write, register under a display name, look up, remove and
 * locate by id, and private sidecar paths are built for each PrivateSideCarType. Rename, Move,
 * Copy and Delete each return a file system transaction and give back a completion callback
 * through an out parameter.
 */
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.FileSystem;
using ALLATO.ImageCoreWrapper;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core
{
	public interface IFileLocationInfo
	{
		string SettingsFile { get; }

		bool WriteLocalICCProfile(McICCProfile argSidecar);

		string RegisterICCProfileDisplayName(byte[] argBuffer, string argDisplayName);

		string GetICCDisplayName(string argSideCarPersistableId);

		void RemoveLocalICCProfile(ICoreImage argImage, string argIccId);

		string IccFile(string argId);

		bool WriteLocalLCCProfile(McLCCProfile argSidecar);

		string RegisterLCCProfileDisplayName(byte[] argBuffer, string argDisplayName);

		string GetLCCDisplayName(string argSideCarPersistableId);

		void RemoveLocalLCCProfile(ICoreImage argImage, string argLccId);

		string LccFile(string argLccid);

		string GetPrivateSideCarPath(IImage argImg, PrivateSideCarType argType);

		string GetSharedSidecarDisplayName(string argLccid, SideCarEntry.SideCarType argType);

		/// <summary>
		/// The out callback is a PostFileOperationHandler, which receives the overall result, the
		/// result of each atomic operation, and a tag.
		/// </summary>
		IFileSystemTransaction Rename(IFileSystem fileSystem, IImage img, string newName, out PostFileOperationHandler onCompletedCallback);

		IFileSystemTransaction Move(IFileSystem fileSystem, IImage img, string newRawFilePath, out PostFileOperationHandler onCompletedCallback);

		IFileSystemTransaction Copy(IFileSystem fileSystem, IImage img, string newRawFilePath, out PostFileOperationHandler onCompletedCallback);

		IFileSystemTransaction Delete(IFileSystem fileSystem, IImage img, out PostFileOperationHandler onCompletedCallback);

		ImgCore.SafeLCCSideCarHandle GetLccHandle(ICoreVariant argVariant);

		ImgCore.Utf8Marshaled_IC_MAX_PATH GetIccDescriptor(ICoreVariant argVariant);
	}
}
