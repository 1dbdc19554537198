using System;
using System.IO;
using System.Text;
using ALLATO.Framework.IO;

namespace ALLATO.Framework
{
	public static class FileHelpers
	{
		/// <summary>
		/// Writes to "path.new" beside the target and then replaces the target with it, so a crash
		/// mid-write leaves the previous file intact. The stream is copied from its current position.
		/// </summary>
		public static void CreateOrReplaceFileAtomically(Stream argContent, string argFilePath)
		{
			var temporaryPath = argFilePath + FileConstants.TemporaryFileExtensionNew;
			using (var file = new FileStream(temporaryPath, FileMode.Create, FileAccess.Write))
			{
				// The whole content is written, also from a stream its writer left at the end.
				if (argContent.CanSeek)
				{
					argContent.Position = 0;
				}
				argContent.CopyTo(file);
			}

			ReplaceWith(temporaryPath, argFilePath);
		}

		public static void CreateOrReplaceFileAtomically(string argContent, string argFilePath)
		{
			using (var content = new MemoryStream(Encoding.UTF8.GetBytes(argContent ?? string.Empty)))
			{
				CreateOrReplaceFileAtomically(content, argFilePath);
			}
		}

		/// <summary>True when no file can be created in the folder (or it does not exist).</summary>
		public static bool IsFolderReadOnly(string argFolderPath)
		{
			try
			{
				var probe = Path.Combine(argFolderPath, Guid.NewGuid().ToString("N") + ".tmp");
				using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
				{
				}

				return false;
			}
			catch (Exception)
			{
				return true;
			}
		}

		/// <summary>Creates the missing folders of the path, then writes the file.</summary>
		public static void WriteAllBytesRecursively(string argFilePath, byte[] argBytes)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(argFilePath)));
			File.WriteAllBytes(argFilePath, argBytes);
		}

		public static bool TryWriteAllBytesRecursive(string argFilePath, byte[] argBytes)
		{
			try
			{
				WriteAllBytesRecursively(argFilePath, argBytes);
				return true;
			}
			catch (Exception ex)
			{
				Log.LogException(Log.TraceLevel.Error, Log.TraceTag.FileSystem, ex, "Unable to write " + argFilePath);
				return false;
			}
		}

		private static void ReplaceWith(string argNewFilePath, string argFilePath)
		{
			if (File.Exists(argFilePath))
			{
				File.Replace(argNewFilePath, argFilePath, null);
			}
			else
			{
				File.Move(argNewFilePath, argFilePath);
			}
		}
	}
}
