/*
 * Base for sidecar handlers. TryLoadFromSideCar maps a sidecar ID to a path through the subclass,
 * then reads it either as a plain file or as an entry in an EIP package, and turns any failure
 * into a false result. The class also keeps undo copies of buffers as ".tmp" files under one temp
 * directory that all handlers share.
 */
using System;
using System.IO;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.Package;

namespace ALLATO.Core.SideCarHandling
{
	public abstract class SideCarHandler : IMcSideCarHandler
	{
		/// <summary>
		/// Only TryWriteToUndoLocation asks for the value unconditionally; the clear and load
		/// methods check IsValueCreated, so they never cause the directory to be requested and
		/// simply do nothing before the first write.
		/// </summary>
		[NotNull] private static readonly Lazy<string> s_rootTempDir = new Lazy<string>(() => EnvironmentCommonCore.Default.TemporaryFileManager.GetTempSubDirectory());

		public abstract string RegisterPersistableID(McBuffer argBuffer, string argDisplayName);
		public abstract string GetDisplayNameForLocalSideCar(string argSideCarPersistableId);
		public abstract string GetDisplayNameForBundledSideCar(string argSideCarPersistableId);
		public abstract bool TryLoadFromBundledSideCar(McSideCarID argId, out McBuffer argPath);
		protected abstract string GetSideCarPath(string argId);

		protected abstract MemoryStream GetStreamFromEip(string argEipPath, string argSideCarId);

		protected static string GetNameWithExtensions(string argS)
		{
			return argS + ".tmp";
		}

		public void ClearUndoDirectory(string argDir)
		{
			// Don't try opening the directory if it could not be created.
			string root = s_rootTempDir.IsValueCreated ? s_rootTempDir.Value : null;
			if (string.IsNullOrWhiteSpace(root))
				return;

			try
			{
				string newDir = Path.Combine(root, argDir);
				if (Directory.Exists(newDir))
					Directory.Delete(newDir, true);
			}
			catch
			{
				// drop through
			}
		}

		public bool TryWriteToUndoLocation(string argDir, string argName, McBuffer argBuffer)
		{
			string root = s_rootTempDir.Value;
			if (string.IsNullOrWhiteSpace(root))
				return false;

			try
			{
				// Write the buffer to the undo location.
				FileHelpers.WriteAllBytesRecursively(Path.Combine(root, argDir, GetNameWithExtensions(argName)), argBuffer.rawData);
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		public bool TryLoadFromUndoLocation(string argDir, string argName, out McBuffer argBuffer)
		{
			argBuffer = null;
			string root = s_rootTempDir.IsValueCreated ? s_rootTempDir.Value : null;
			if (string.IsNullOrWhiteSpace(root))
				return false;

			string newDir = null;
			try
			{
				// Read the buffer from the undo location.
				newDir = Path.Combine(root, argDir, GetNameWithExtensions(argName));
				// Any failure, such as a missing file, a bad path or an access error, leaves
				// argBuffer null and returns false.
				argBuffer = new McBuffer(File.ReadAllBytes(newDir));
			}
			catch (Exception)
			{
				// Failed to locate the file.
				return false;
			}

			return true;
		}


		protected static bool HandleRaw(string argSideCarPath, out McBuffer argBuffer)
		{
			argBuffer = null;
			try
			{
				// Checking for the file first lets a missing sidecar fail quietly; read errors
				// after that are caught and also reported as false.
				if (!File.Exists(argSideCarPath))
					return false;

				argBuffer = new McBuffer(File.ReadAllBytes(argSideCarPath));
				return true;
			}
			catch
			{
				argBuffer = null;
				return false;
			}
		}

		#region IMcSideCarHandler
		public bool TryLoadFromSideCar(McSideCarID argId, out McBuffer argBuffer)
		{
			// Defaults if no handled.
			argBuffer = null;

			// Get the path from the side car ID.
			string path = GetSideCarPath(argId.FileName);
			if (path == null)
				return false;

			// Plain file if the path is not an EIP package.
			if (!PackageManager.IsEip(path))
				return HandleRaw(path, out argBuffer);

			// argId.FileName is passed again so the package lookup can find this sidecar's entry
			// inside the EIP file.
			return HandleEip(path, argId.FileName, out argBuffer);
		}

		private bool HandleEip(string argEipPath, string argId, out McBuffer argBuffer)
		{
			argBuffer = null;

			MemoryStream stream = null;
			try
			{
				// An exception from the package lookup is treated like a null stream, so a broken
				// package yields false instead of throwing.
				stream = GetStreamFromEip(argEipPath, argId);
			}
			catch
			{
			}

			if (stream == null)
				return false;

			argBuffer = new McBuffer(stream.ToArray());
			return true;
		}
		#endregion // IMcSideCarHandler
	}
}
