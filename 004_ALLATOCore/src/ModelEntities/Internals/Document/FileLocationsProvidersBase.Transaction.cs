/*
 * Builds, tags and completes file-system transactions that move, copy, rename or delete an image
 * together with its sidecar files. The Rename, Move, Copy and Delete methods wrap their atomic
 * operations in a SimpleFileSystemTransaction whose tag is an OperationTag, and building that tag
 * locks every source and destination path at once. When the file system reports completion,
 * OnOperationCompletedCallback packs the outcome into a TaskTag. SendNotification then routes it
 * to the matching virtual OnImage…Complete hook and releases the locks in a finally block.
 * MoveCopyDeleteOperations assembles the ordered list of atomic operations for one image, with the
 * raw file first.
 */
using ALLATO.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.FileSystem;
using ALLATO.FileSystem.CoreExtensions;
using ALLATO.FileSystem.Enums;
using ALLATO.Framework;
using ALLATO.Framework.UserAnalytics;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
	public abstract partial class FileLocationsProvidersBase
	{
		/// <summary>
		/// Carries everything the completion callback needs, plus the path lock taken when it is
		/// built. The lock is released only through ReleaseTakenLocks.
		/// </summary>
		private class OperationTag
		{
			public readonly FileLocationsProvidersBase Locations;
			public readonly OperationType Operation;
			public readonly IImage Image;
			/// <summary>
			/// For Copy and Move this is the source raw path that RetrieveNewPath matches against
			/// each operation's SourceFullPath. For a non-virtual Rename it is the path returned by
			/// RenameCore, used the same way. For a virtual Rename it is the new name itself, and
			/// for Delete it is empty.
			/// </summary>
			public readonly string StringData;
			public readonly bool WasVirtualRenameOnly;
			/// <summary>
			/// Stays null when there is no file system, no operations, or no lockable path, so
			/// ReleaseTakenLocks then does nothing.
			/// </summary>
			private readonly IDisposable m_operationItemsLock;

			private OperationTag(OperationType operation, IImage image, string stringData, FileLocationsProvidersBase locations, bool virtualRenameOnly, IEnumerable<IFileSystemAtomicOperation> originalOperations, ALLATO.FileSystem.IFileSystem fileSystem)
			{
				this.Image = image;
				StringData = stringData;
				Locations = locations;
				WasVirtualRenameOnly = virtualRenameOnly;
				Operation = operation;

				// Locking in the constructor means the paths are held from the moment the
				// transaction is built until the completion callback runs.
				LockOperations(operation, fileSystem, originalOperations, out m_operationItemsLock);
			}

			public void ReleaseTakenLocks()
			{
				if (m_operationItemsLock != null)
					m_operationItemsLock.Dispose();
			}

			/// <summary>
			/// Gathers the paths of all operations into one list per lock type, then calls
			/// LockPaths a single time. Null inputs or an empty result leave resultingLock null.
			/// </summary>
			private static void LockOperations(OperationType operation, ALLATO.FileSystem.IFileSystem fileSystem, IEnumerable<IFileSystemAtomicOperation> operations, out IDisposable resultingLock)
			{
				resultingLock = null;

				if (fileSystem == null || operations == null)
					return;

				Dictionary<ItemLockType, IEnumerable<string>> locksToPerform = null;

				foreach (var i in operations)
				{
					ProcessAtomicOperationLocks(i, operation, ref locksToPerform);
				}

				if (locksToPerform == null || locksToPerform.Count == 0)
					return;

				resultingLock = fileSystem.LockPaths(locksToPerform);
			}

			/// <summary>
			/// Maps the operation kind to lock flags. Copy protects its source with
			/// LockPreventsWriteAndReadDeletion, while the other kinds use LockPreventsWrite.
			/// Delete locks no destination. An unknown kind throws, and the exception leaves the
			/// OperationTag constructor.
			/// </summary>
			private static void ProcessAtomicOperationLocks(IFileSystemAtomicOperation fileSystemAtomicOperation, OperationType operation, ref Dictionary<ItemLockType, IEnumerable<string>> locksToPerform)
			{
				if (fileSystemAtomicOperation == null)
					return;

				ItemLockType source = ItemLockType.NotLocked, destination = ItemLockType.NotLocked;



				switch (operation)
				{
					case OperationType.Rename:
						source = ItemLockType.RenameSource | ItemLockType.LockPreventsWrite;
						destination = ItemLockType.RenameDestination | ItemLockType.LockPreventsWrite;
						break;
					case OperationType.Move:
						source = ItemLockType.MoveSource | ItemLockType.LockPreventsWrite;
						destination = ItemLockType.MoveDestination | ItemLockType.LockPreventsWrite;
						break;
					case OperationType.Copy:
						source = ItemLockType.CopySource | ItemLockType.LockPreventsWriteAndReadDeletion;
						destination = ItemLockType.CopyDestination | ItemLockType.LockPreventsWrite;
						break;
					case OperationType.Delete:
						source = ItemLockType.DeleteSource | ItemLockType.LockPreventsWrite;
						destination = ItemLockType.NotLocked;
						break;
					default:
						throw new ArgumentOutOfRangeException("operation");
				}

				AddLockToDictionary(source, fileSystemAtomicOperation.SourceFullPath, ref locksToPerform);
				AddLockToDictionary(destination, fileSystemAtomicOperation.DestinationFullPath, ref locksToPerform);
			}

			private static void AddLockToDictionary(ItemLockType type, string path,
												ref Dictionary<ItemLockType, IEnumerable<string>> target)
			{
				// Skips a NotLocked type and a null or empty path. For example, a Delete only ever
				// adds its source path.
				if (type == ItemLockType.NotLocked || String.IsNullOrEmpty(path))
					return;


				// The dictionary is created lazily, so a null dictionary still means "nothing to
				// lock" when LockOperations checks it.
				target = target ?? new Dictionary<ItemLockType, IEnumerable<string>>();

				// The cast holds because every value is the List created below. A path seen twice
				// is added twice, not deduplicated.
				if (target.ContainsKey(type))
				{
					((List<string>)target[type]).Add(path);
				}
				else
				{
					target[type] = new List<string> { path };
				}
			}

			/// <summary>
			/// Only Rename can set WasVirtualRenameOnly. Delete stores an empty string as its data.
			/// </summary>
			public static OperationTag Copy(ALLATO.FileSystem.IFileSystem fileSystem, IImage image, string sourceFullPath, FileLocationsProvidersBase owner, IFileSystemAtomicOperation[] originalOperations)
			{
				return new OperationTag(OperationType.Copy, image, sourceFullPath, owner, false, originalOperations, fileSystem);
			}

			public static OperationTag Rename(ALLATO.FileSystem.IFileSystem fileSystem, IImage image, string renameData, bool isVirtualRenameOnly, FileLocationsProvidersBase owner, IFileSystemAtomicOperation[] originalOperations)
			{
				return new OperationTag(OperationType.Rename, image, renameData, owner, isVirtualRenameOnly, originalOperations, fileSystem);
			}

			public static OperationTag Delete(ALLATO.FileSystem.IFileSystem fileSystem, IImage image, FileLocationsProvidersBase owner, IFileSystemAtomicOperation[] originalOperations)
			{
				return new OperationTag(OperationType.Delete, image, string.Empty, owner, false, originalOperations, fileSystem);
			}

			public static OperationTag Move(ALLATO.FileSystem.IFileSystem fileSystem, IImage image, string sourceRawFilePath, FileLocationsProvidersBase owner, IFileSystemAtomicOperation[] originalOperations)
			{
				return new OperationTag(OperationType.Move, image, sourceRawFilePath, owner, false, originalOperations, fileSystem);
			}

			public enum OperationType
			{
				Rename,
				Move,
				Copy,
				Delete
			}
		}

		/// <summary>
		/// Bundles the completion arguments: the overall result, the per-operation success flags,
		/// and the originating OperationTag.
		/// </summary>
		private class TaskTag
		{
			public readonly bool Result;
			public readonly IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>> AtomicResults;
			public readonly OperationTag Tag;

			public TaskTag(bool result, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>> atomicResults, OperationTag tag)
			{
				Result = result;
				AtomicResults = atomicResults;
				Tag = tag;
			}
		}

		/// <summary>
		/// THIS IS NOT A THREAD SAFE CLASS
		/// </summary>
		public class SimpleFileSystemTransaction : IFileSystemTransaction
		{
			private readonly object mTag;
			private readonly bool m_isEmptyTransaction;

			/// <summary>
			/// An empty transaction never creates InternalOperations, so that list and
			/// MasterOperation both stay null.
			/// </summary>
			private SimpleFileSystemTransaction() : this(false, null, true)
			{
			}

			public SimpleFileSystemTransaction(object tag) : this(false, tag, true)
			{
			}

			/// <summary>
			/// The first operation becomes MasterOperation and the rest become InternalOperations.
			/// For example, [raw, xmp, proxy] gives master raw and internal [xmp, proxy]. A
			/// zero-length array gives no operations, yet the transaction is still not marked
			/// empty.
			/// </summary>
			public SimpleFileSystemTransaction(IFileSystemAtomicOperation[] files, object tag) : this(false, tag, false)
			{
				if (files.Length > 0)
				{
					MasterOperation = files.First();
					InternalOperations.AddRange(files.Skip(1));
				}
			}

			private SimpleFileSystemTransaction(bool masterOperationFirst, object tag, bool isEmptyTransaciton)
			{
				m_isEmptyTransaction = isEmptyTransaciton;

				if (!m_isEmptyTransaction)
				{
					InternalOperations = new List<IFileSystemAtomicOperation>();
					MasterOperationExecutesFirst = masterOperationFirst;
				}
				mTag = tag;
			}

			/// <summary>
			/// Each read of this property creates a new instance.
			/// </summary>
			public static SimpleFileSystemTransaction Empty => new SimpleFileSystemTransaction();

			public List<IFileSystemAtomicOperation> InternalOperations { get; private set; }

			public IFileSystemAtomicOperation MasterOperation { get; private set; }

			/// <summary>
			/// Exposes only the internal operations, so the master operation is not included. For
			/// an empty transaction it is null.
			/// </summary>
			public IEnumerable<IFileSystemAtomicOperation> OperationSourcesAndDestinations { get { return InternalOperations; } }

			public bool MasterOperationExecutesFirst { get; private set; }

			public bool IsEmptyTransaction => m_isEmptyTransaction;

			public object Tag => mTag;

			public bool PerformSilent => false;
		}

		#region IFIleSystemOperation Callback Code

		/// <summary>
		/// Exceptions from any hook are logged and tracked rather than rethrown, because this runs
		/// as a completion callback.
		/// </summary>
		private static void SendNotification(TaskTag tag)
		{
			try
			{
				switch (tag.Tag.Operation)
				{
					case OperationTag.OperationType.Rename:
						string newName = null;
						// A virtual rename moves no files, so StringData already holds the new
						// name.
						if (tag.Tag.WasVirtualRenameOnly)
						{
							newName = tag.Tag.StringData;
						}
						else
						{
							string newRawFile = null;

							if (tag.Result)
							{
								// The destination of the operation whose source matches StringData
								// supplies the new path, and its file name becomes newName.
								newRawFile = RetrieveNewPath(tag.AtomicResults, tag.Tag.StringData);
							}

							if (newRawFile != null)
								newName = System.IO.Path.GetFileName(newRawFile);

							// If the document already holds a different persistency image at the
							// new path, that image is deleted synchronously before the hook
							// updates the renamed image.
							if (tag.Tag.Image.Document.GetImage(newRawFile) is ALLATO.Core.ModelEntities.Persistency.IPersistencyImage pi && pi != tag.Tag.Image)
							{
								((BriviVelDocument)pi.Document)?.DeleteImagesSynchronously(new[] { pi });
							}
						}

						// Success is reported only when the transaction succeeded and a new name
						// was found.
						tag.Tag.Locations.OnImageRenameComplete(tag.Result && newName != null, tag.Tag.Image, newName, tag.Tag.WasVirtualRenameOnly);
						break;
					case OperationTag.OperationType.Move:
						{
							string newPath = null;

							if (tag.Result)
							{
								newPath = RetrieveNewPath(tag.AtomicResults, tag.Tag.StringData);
							}

							// Same replacement of an existing image at the destination as in the
							// rename case.
							if (tag.Tag.Image.Document.GetImage(newPath) is ALLATO.Core.ModelEntities.Persistency.IPersistencyImage pi && pi != tag.Tag.Image)
							{
								((BriviVelDocument)pi.Document)?.DeleteImagesSynchronously(new[] { pi });
							}

							tag.Tag.Locations.OnImageMoveComplete(tag.Result && newPath != null, tag.Tag.Image, newPath);
							break;
						}
					case OperationTag.OperationType.Copy:
						{
							string newPath = null;

							if (tag.Result)
							{
								newPath = RetrieveNewPath(tag.AtomicResults, tag.Tag.StringData);
							}

							// Unlike Move and Rename, Copy removes no image already at the
							// destination.
							tag.Tag.Locations.OnImageCopyComplete(tag.Result && newPath != null, tag.Tag.Image,
																  newPath);
							break;
						}
					case OperationTag.OperationType.Delete:
						tag.Tag.Locations.OnImageDeleteComplete(tag.Result, tag.Tag.Image);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch(Exception e)
			{
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Doc, $"Image file system operation callback exception : { e } : { e.Message }");
				UserAnalyticsMonitor.TrackException(false, e, nameof(FileLocationsProvidersBase) + " : Notification callback thread");
			}
			finally
			{
				// Locks are released after the hook, even when the operation failed or the hook
				// threw.
				tag?.Tag?.ReleaseTakenLocks();
			}
		}

		#endregion IFIleSystemOperation Callback Code

		#region Creating FileSystem Connections

		/// <summary>
		/// Builds, but does not run, the atomic operations for one image. A null or whitespace
		/// destinationFile means there is no destination, as for a delete. The raw file comes first
		/// unless onlyCatalogSidecars is set, so it becomes the MasterOperation when the array is
		/// passed to SimpleFileSystemTransaction. An image without a raw path yields an empty
		/// array.
		/// </summary>
		public static IFileSystemAtomicOperation[] MoveCopyDeleteOperations(
			ICoreImage img,
			[CanBeNull] string destinationFile,
			bool isDeleting,
			bool skipLCCandICC,
			bool onlyCatalogSidecars)
		{

			// compute destination naked file paths

			SessionFileLocationsProvider.SettingsLocationVersion settingsVersion = SessionFileLocationsProvider.NewestSettingsLocationVersion;

			// The destination layout follows the source provider's settings version. When the
			// image has no SessionFileLocationsProvider, the newest version is used.
			SessionFileLocationsProvider srcFileLocations = img.SafeGetChild<ALLATO.Core.IFileLocationInfo, ICoreImage>
			(
				i => i.FileLocationInfo
			) as SessionFileLocationsProvider;

			if (srcFileLocations != null)
				settingsVersion = srcFileLocations.SettingsLocationVersionOfThisInstance;

			// Null when there is no destination file.
			var destFileLocations = string.IsNullOrWhiteSpace(destinationFile)
				? null
				: SessionFileLocationsProviderFactory.DefaultInstance.SessionFilesLocationsFromRawFilePath(destinationFile, img.IsPackageFile, null, settingsVersion);

			// create combined list of operations
			var operations = new List<IFileSystemAtomicOperation>(20);

			string rawFilePath = img.ImageFileNode?.FileSystemPath;

			if (string.IsNullOrWhiteSpace(rawFilePath))
			{
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.General, "Can't move, copy or delete an image with no path");
				return new IFileSystemAtomicOperation[0];
			}

			var factory = new FileSystemOperationFactory();

			if (!onlyCatalogSidecars)
			{
				// The raw file is always the first entry when it is included.
				operations.Add(factory.CreateSimpleFileSystemOperation(rawFilePath, destFileLocations.SafeGetChild<string, SessionFileLocationsProvider>(d => d.ImageFile), false, false));
			}

			// BriviVel settings files are scanned only for non-package images and only when the
			// full set of files is requested.
			if (img.IsPackageFile == false && !onlyCatalogSidecars)
			{
				try
				{
					// Look for different file locations for now
					var destinationDirectory = string.IsNullOrWhiteSpace(destinationFile) ? null : System.IO.Path.GetDirectoryName(destinationFile);
					var destinationFileName = string.IsNullOrWhiteSpace(destinationFile) ? null : System.IO.Path.GetFileName(destinationFile);

					var briviVelDirectory = System.IO.Path.Combine(img.PathToImageDirectory, "BriviVel");
					if (System.IO.Directory.Exists(briviVelDirectory))
					{
						// Picks up every file named "<image file name>.*" in each
						// BriviVel/Settings* folder and recreates the same relative folder beside
						// the destination. For example, Settings1/a.raw.cos becomes <dest
						// dir>/BriviVel/Settings1/b.raw.cos when a.raw becomes b.raw.
						foreach (var settingsFolder in System.IO.Directory.GetDirectories(briviVelDirectory, "Settings*"))
						{
							// A failure inside one settings folder skips only that folder. The
							// outer catch covers failures while listing the folders.
							try
							{
								var sourceFileName = img.FileName;
								var sourceRelativePath = settingsFolder.GetRelativePath(true, img.PathToImageDirectory, true);
								var destinationDirectoryForThisSettingsFolder = string.IsNullOrWhiteSpace(destinationFile) ? null : System.IO.Path.GetFullPath(System.IO.Path.Combine(destinationDirectory, sourceRelativePath));

								var allFilesInDirectory = System.IO.Directory.GetFiles(settingsFolder, sourceFileName + ".*");
								foreach (var f in allFilesInDirectory)
								{
									var fileName = System.IO.Path.GetFileName(f);
									// With skipLCCandICC set, names ending in .lcc or .icm are
									// left out.
									if (skipLCCandICC && (fileName.EndsWith(".lcc", StringComparison.InvariantCultureIgnoreCase) || fileName.EndsWith(".icm", StringComparison.InvariantCultureIgnoreCase)))
										continue;
									// For example, the file a.raw.cos with source name a.raw gives
									// the suffix .cos, which is then appended to the destination
									// file name.
									var suffix = fileName.Substring(sourceFileName.Length);
									var destinationName = string.IsNullOrWhiteSpace(destinationFile) ? null : destinationFileName + suffix;
									operations.Add(
										factory.CreateSimpleFileSystemOperation(
											f,
											string.IsNullOrWhiteSpace(destinationFile) ? null : System.IO.Path.Combine(destinationDirectoryForThisSettingsFolder, destinationName),
											isDeleting,
											isDeleting
											));
								}
							}
							catch (Exception)
							{
								// swallow the exceptions
							}
						}
					}
				}
				catch (Exception)
				{
					// swallow the exceptions
				}
			}

			// Proxy, denoise, focus-mask and catalog sidecar files are added only if they exist
			// and are not the raw file itself.
			if (CheckFileExistsAndItIsntTheRawFile(img.ProxyFileNode, rawFilePath))
			{
				operations.Add(factory.CreateSimpleFileSystemOperation(img.ProxyFileNode.FileSystemPath, destFileLocations.SafeGetChild<string, SessionFileLocationsProvider>(d => d.ProxyFile), true, isDeleting));
			}

			if (CheckFileExistsAndItIsntTheRawFile(img.DenoiseFileNode, rawFilePath))
			{
				operations.Add(factory.CreateSimpleFileSystemOperation(img.DenoiseFileNode.FileSystemPath, destFileLocations.SafeGetChild<string, SessionFileLocationsProvider>(d => d.DenoiseFile), true, isDeleting));
			}

			foreach (SessionFileLocationsProvider.ThumbnailAndUuid i in SessionFileLocationsProvider.GetPrecachedThumbsForImage(img))
			{
				// When deleting or when there is no destination, the thumbnail destination is an
				// empty string. Otherwise the thumbnail path is derived from the destination
				// directory, the destination file name and the thumbnail's Uuid.
				var destination = isDeleting || string.IsNullOrWhiteSpace(destinationFile)
					? string.Empty
					: SessionFileLocationsProvider.GetPrecachedThumbnailPath(System.IO.Path.GetDirectoryName(destinationFile), System.IO.Path.GetFileName(destinationFile), i.Uuid);
				operations.Add(factory.CreateSimpleFileSystemOperation(i.ThumbnailFileFullPath, destination, true, isDeleting));
			}

			if (CheckFileExistsAndItIsntTheRawFile(img.FocusMaskNode, rawFilePath))
			{
				operations.Add(factory.CreateSimpleFileSystemOperation(img.FocusMaskNode.FileSystemPath, destFileLocations.SafeGetChild<string, SessionFileLocationsProvider>(d => d.FocusMaskFile), true, isDeleting));
			}

			// Local adjustments and stray-hair removal files are included only in
			// onlyCatalogSidecars mode.
			if (onlyCatalogSidecars)
			{
				if (CheckFileExistsAndItIsntTheRawFile(img.LocalAdjustmentsFileNode, rawFilePath))
				{
					operations.Add(factory.CreateSimpleFileSystemOperation(img.LocalAdjustmentsFileNode.FileSystemPath, destFileLocations.SafeGetChild<string, SessionFileLocationsProvider>(d => d.LocalAdjustmentsFile), true, isDeleting));
				}

				if (CheckFileExistsAndItIsntTheRawFile(img.StrayHairRemovalFileNode, rawFilePath))
				{
					operations.Add(factory.CreateSimpleFileSystemOperation(img.StrayHairRemovalFileNode.FileSystemPath, destFileLocations.SafeGetChild<string, SessionFileLocationsProvider>(d => d.StrayHairRemovalFile), true, isDeleting));
				}
			}

			// True when another known image file shares this base name, or when that check fails.
			var keepCopyInSourceDirectory = CheckIfMoreThanOneImagesUseTheSameXmp(img);

			// A shared XMP is not deleted along with the image. For a move or copy, it is passed
			// with keepCopyInSourceDirectory set.
			if (!onlyCatalogSidecars && CheckFileExistsAndItIsntTheRawFile(img.SidecarXMPNode, rawFilePath) && !SkipCreationOfXmpOperation(keepCopyInSourceDirectory, isDeleting))
			{
				operations.Add(factory.CreateSimpleFileSystemOperation(img.SidecarXMPNode.FileSystemPath, destFileLocations.SafeGetChild<string, SessionFileLocationsProvider>(d => d.SidecarXMPFile), false, isDeleting, keepCopyInSourceDirectory));
			}

			return operations.ToArray();
		}

		private static bool SkipCreationOfXmpOperation(bool keepCopyInSourceDirectory, bool isDeleting)
		{
			return keepCopyInSourceDirectory && isDeleting;
		}

		/// <summary>
		/// Counts the files in the image directory named "&lt;base name&gt;.*" that end in one of
		/// SupportedFiles.AllKnownExtensions. For example, IMG_1.cr2 and IMG_1.jpg both qualifying
		/// gives a count of 2, so the result is true. On an exception it returns true, which makes
		/// deletes keep the XMP.
		/// </summary>
		private static bool CheckIfMoreThanOneImagesUseTheSameXmp(ICoreImage argImage)
		{
			try
			{
				return System.IO.Directory.GetFiles(
						argImage.PathToImageDirectory,
						$"{argImage.FileNameWithoutExtension}.*"
					)
					.Where(@file => SupportedFiles.AllKnownExtensions.Any(ext => @file.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
					.Count() > 1;
			}
			catch
			{
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.General, "Exception Thrown: Could Not Determine if we should keep the XMP");
				return true;
			}
		}

		private static bool CheckFileExistsAndItIsntTheRawFile(ALLATO.FileSystem.IFileInfo argFile, string argImageFilePath)
		{
			if (argFile == null)
				return false;

			// Refresh runs before Exist is read so that the current disk state is used. The path
			// comparison is ordinal and ignores case.
			argFile.Refresh();
			return argFile.Exist && string.Compare(argFile.FileSystemPath, argImageFilePath, StringComparison.OrdinalIgnoreCase) != 0;
		}

		/// <summary>
		/// Callback from file system
		/// </summary>
		private static void OnOperationCompletedCallback(bool result, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>> atomicResults, object tag)
		{
			// Any tag that is not an OperationTag, including null, is ignored without
			// notification.
			if (!(tag is OperationTag myTag))
				return;

			SendNotification(new TaskTag(result, atomicResults, myTag));
		}

		/// <summary>
		/// Finds the first operation whose source equals oldRawFilePath and returns its
		/// destination. It returns null when there is no such operation or it has no destination.
		/// It also returns null when the operation failed and cannot be ignored. A failed operation
		/// marked CanBeIgnored still yields its destination.
		/// </summary>
		private static string RetrieveNewPath(IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>> atomicResults,
											string oldRawFilePath)
		{
			var result = atomicResults.FirstOrDefault(
				kvp => ALLATO.FileSystem.FileSystemUtilities.ArePathsEqual(kvp.Key.SourceFullPath, oldRawFilePath));
			// FirstOrDefault on KeyValuePair returns a default pair with a null Key when nothing
			// matches.
			if (result.Key == null || string.IsNullOrWhiteSpace(result.Key.DestinationFullPath))
					return null;

			if (!result.Value && !result.Key.CanBeIgnored)
					return null;
			return result.Key.DestinationFullPath;
		}

		/// <summary>
		/// Left empty here, so a delete only releases its locks unless a subclass overrides this
		/// hook.
		/// </summary>
		protected virtual void OnImageDeleteComplete(bool argResult, IImage argImage)
		{
			// Do Nothing
		}

		/// <summary>
		/// Left empty here, so the copied image is not updated unless a subclass overrides this
		/// hook.
		/// </summary>
		protected virtual void OnImageCopyComplete(bool result, IImage image, string newRawFilePath)
		{
			//Stub
		}

		/// <summary>
		/// BriviVelImage is moved without the CanChangePathTo check, while other images are moved
		/// only if that check allows it.
		/// </summary>
		protected virtual void OnImageMoveComplete(bool result, IImage image, string newRawFilePath)
		{
			// A failed move leaves the image's path unchanged.
			if (!result)
				return;

			if (image is BriviVelImage image1)
			{
				image1.ForceChangePathTo(newRawFilePath);
			}
			else if (image.CanChangePathTo(newRawFilePath))
			{
				image.ChangePathTo(newRawFilePath);
			}
		}

		protected virtual void OnImageRenameComplete(bool result, IImage image, string newName, bool wasVirtualRenameOnly)
		{
			// A failed rename, or a virtual one, leaves the image's file name unchanged.
			if (!result || wasVirtualRenameOnly)
				return;

			if (image is BriviVelImage image1)
			{
				image1.ForceSetFileName(newName);
			}
			else
			{
				// The new path is the image's current directory joined with newName, so a rename
				// never changes the folder.
				string pathToDir = image.PathToImageDirectory;
				if (image.CanChangePathTo(System.IO.Path.Combine(pathToDir, newName)))
				{
					image.ChangePathTo(System.IO.Path.Combine(pathToDir, newName));
				}
			}
		}

		#endregion IFIleSystemOperation Callback Code
	}
}
