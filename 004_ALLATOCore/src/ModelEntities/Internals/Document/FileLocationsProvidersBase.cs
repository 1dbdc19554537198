using System;
using System.ComponentModel;
using ALLATO.FileSystem;
using ALLATO.Core.ModelEntities.Persistency;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using ImgCore;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
	/// <summary>
	/// The interface listing the possible operations on files related to an
	/// ICoreImage, commonly exposed trough a class member of ICoreImage (FileLocationInfo)
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public interface IFileLocationInfo
	{
		/// <summary>
		/// Rename / Move / Delete / Copy Transaction functions.
		/// NOTE : Callback can occur on a different thread than the calling thread, so beware !
		/// NOTE 2 : Callback provider is of the same type as the current one ! So be aware of mismatched IN progress Operations
		/// IF Result == false, then the onCompletedCallback will be null
		/// </summary>
		IFileSystemTransaction Rename(IFileSystem fileSystem, IImage img, string newRawFilePath, out PostFileOperationHandler onCompletedCallback);
		/// <summary>
		/// The same contract as Rename applies: a denied operation returns an empty transaction
		/// with a null callback.
		/// </summary>
		IFileSystemTransaction Move(IFileSystem fileSystem, IImage img, string newRawFilePath, out PostFileOperationHandler onCompletedCallback);
		IFileSystemTransaction Copy(IFileSystem fileSystem, IImage img, string newRawFilePath, out PostFileOperationHandler onCompletedCallback);
		IFileSystemTransaction Delete(IFileSystem fileSystem, IImage img, out PostFileOperationHandler onCompletedCallback);
	}

	/// <summary>
	/// The class that implements the common part for the new and the legacy file structures, for a session file.
	/// </summary>
	public abstract partial class FileLocationsProvidersBase : IFileLocationInfo, ALLATO.Core.IFileLocationInfo
	{
		#region Path Info
		
		public abstract string SettingsFile { get; }

		public abstract bool WriteLocalICCProfile(McICCProfile argSidecar);
		public abstract string RegisterICCProfileDisplayName(byte[] argBuffer, string argDisplayName);
		public abstract string GetICCDisplayName(string argSideCarPersistableId);
		public abstract void RemoveLocalICCProfile(ICoreImage argImg, string argId);
		public abstract string IccFile(string argId);

		public abstract string GetLCCDisplayName(string argSideCarPersistableId);
		public abstract void RemoveLocalLCCProfile(ICoreImage argVariant, string argLccId);
		public abstract bool WriteLocalLCCProfile(McLCCProfile argSidecar);
		public abstract string RegisterLCCProfileDisplayName(byte[] argBuffer, string argDisplayName);
		public abstract string LccFile(string argLccid);

		public abstract string GetPrivateSideCarPath(IImage argImg, PrivateSideCarType argType);
		public abstract string GetSharedSidecarDisplayName(string argLccid, SideCarEntry.SideCarType argType);

		protected abstract bool RenameCore(IImage argImg, string argNewNameWithExtension, out IFileSystemAtomicOperation[] argOperations, out string argRawFileSourcePath);
		protected abstract bool MoveCore(IImage argImg, string argNewRawFilePath, out IFileSystemAtomicOperation[] argOperations, out string argRawFileSourcePath);
		protected abstract bool CopyCore(IImage argImg, string argNewRawFilepath, out IFileSystemAtomicOperation[] argOperations, out string argRawFileSourcePath);
		protected abstract bool DeleteCore(IImage argImg, out IFileSystemAtomicOperation[] argOperations);
		public abstract SafeLCCSideCarHandle GetLccHandle(ICoreVariant argVariant);
		public abstract Utf8Marshaled_IC_MAX_PATH GetIccDescriptor(ICoreVariant argVariant);


		#endregion Path Info

		#region Operations

		/// <summary>
		/// Prepares the transaction renaming the image file and sets the callback for when the rename operation is completed
		/// </summary>
		/// <param name="img">The image for which OnImageRenameComplete will be called at the end of the rename.</param>
		/// <param name="newNameWithExtension">The new file name for the operation</param>
		/// <param name="onCompletedCallback">The method that will be called when operation is completed</param>
		/// <returns>The transaction to perform, or an empty transaction if the operation is denied.</returns>
		public IFileSystemTransaction Rename(IFileSystem fileSystem, IImage img, string newNameWithExtension, out PostFileOperationHandler onCompletedCallback)
		{

			IFileSystemAtomicOperation[] operations;
			string newRawFileName;
			// A denied rename returns the empty transaction with a null callback, which matches
			// the interface contract.
			if (RenameCore(img, newNameWithExtension, out operations, out newRawFileName) == false)
			{
				onCompletedCallback = null;
				return SimpleFileSystemTransaction.Empty;
			}

			onCompletedCallback = OnOperationCompletedCallback;

			// No operations and no raw path means a rename that touches no files; the tag then
			// carries the new name and the rename is marked virtual.
			if (operations == null || operations.Length == 0)
			{
				if (String.IsNullOrEmpty(newRawFileName))
					return new SimpleFileSystemTransaction(OperationTag.Rename(fileSystem, img, newNameWithExtension, true, this, new IFileSystemAtomicOperation[0]));
			}

			// If operations are missing but a raw path was returned, the operation goes ahead as a
			// real rename with no atomic operations, and its callback will report failure.
			operations = operations ?? new IFileSystemAtomicOperation[0];

			return new SimpleFileSystemTransaction(operations,
				OperationTag.Rename(fileSystem, img, newRawFileName, false, this, operations));
		}

		/// <summary>
		/// Prepares the transaction moving the image file and sets the callback for when the file move operation is completed
		/// </summary>
		/// <param name="img">The image for which OnImageMoveComplete will be called at the end of the move.</param>
		/// <param name="newRawFilePath">The destination file path for the operation</param>
		/// <param name="onCompletedCallback">The method that will be called when operation is completed</param>
		/// <returns>The transaction to perform, or an empty transaction if the operation is denied.</returns>
		public IFileSystemTransaction Move(IFileSystem fileSystem, 
			IImage img,
			string newRawFilePath, 
			out PostFileOperationHandler onCompletedCallback)
		{
			IFileSystemAtomicOperation[] operations;
			string oldPath;
			if (MoveCore(img, newRawFilePath, out operations, out oldPath) == false)
			{
				onCompletedCallback = null;
				return SimpleFileSystemTransaction.Empty;
			}
			operations = operations ?? new IFileSystemAtomicOperation[0];
			onCompletedCallback = OnOperationCompletedCallback;

			// The tag keeps the old raw path so the callback can find the destination of the
			// raw-file operation.
			var opertag = OperationTag.Move(fileSystem, img, oldPath, this, operations);

			return new SimpleFileSystemTransaction(operations, opertag);
		}

		/// <summary>
		/// Prepares the transaction copying the image file and sets the callback for when the file copy operation is completed
		/// </summary>
		/// <param name="img">The image for which OnImageCopyComplete will be called at the end of the copy.</param>
		/// <param name="newRawFilePath">The destination file path for the operation</param>
		/// <param name="onCompletedCallback">The method that will be called when operation is completed</param>
		/// <returns>The transaction to perform, or an empty transaction if the operation is denied.</returns>
		public IFileSystemTransaction Copy(IFileSystem fileSystem,
			IImage img,
			string newRawFilePath, 
			out PostFileOperationHandler onCompletedCallback)
		{
			IFileSystemAtomicOperation[] operations;
			string oldPath;
			if (CopyCore(img, newRawFilePath, out operations, out oldPath) == false)
			{
				onCompletedCallback = null;
				return SimpleFileSystemTransaction.Empty;
			}
			operations = operations ?? new IFileSystemAtomicOperation[0];
			onCompletedCallback = OnOperationCompletedCallback;
			return new SimpleFileSystemTransaction(operations, OperationTag.Copy(fileSystem, img, oldPath, this, operations));
		}

		/// <summary>
		/// Prepares the transaction deleting the image file, OnImageDeleteComplete being called for notification when the operation is completed.
		/// </summary>
		/// <param name="img">The image for which OnImageDeleteComplete will be called at the end of the delete.</param>
		/// <returns>The transaction to perform, or an empty transaction if the operation is denied.</returns>
		public IFileSystemTransaction Delete(IFileSystem fileSystem, IImage img, out PostFileOperationHandler onCompletedCallback)
		{
			IFileSystemAtomicOperation[] operations;

			// Unlike the others, a delete needs no path in its tag, because its result comes only
			// from the overall success flag.
			if (DeleteCore(img, out operations) == false)
			{
				onCompletedCallback = null;
				return SimpleFileSystemTransaction.Empty;
			}

			operations = operations ?? new IFileSystemAtomicOperation[0];
			onCompletedCallback = OnOperationCompletedCallback;

			return new SimpleFileSystemTransaction(operations, OperationTag.Delete(fileSystem, img, this, operations));
		}

		#endregion Operations
	}
}
