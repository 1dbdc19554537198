using System;
using System.Collections.Generic;
using System.IO;
using ALLATO.Framework.Security;

namespace ALLATO.Framework.CrashHandling
{
	/// <summary>Utility for detecting crashes that killed the process hard before being able to run exit logic (such as C++ destructors).</summary>
	public class HardCrashDetector
	{
		// Open streams that keep the BSOD detection files alive while the process runs
		static public readonly List<FileStream> s_KeepAliveWhileRunning = new List<FileStream>();

		List<string> m_fileNames;  // original filenames
		string m_rootDirectory;  // root path for all files involved

		/// <summary>The last write time for the shut down files.</summary>
		public DateTime? LastRunDate { get; private set; }

		/// <summary>
		/// Checks whether some files still exist from the previous run, which would suggest that the app crashed or was somehow terminated without running exit logic.
		/// REQUIRES the provided filenames to be usable filenames. That is, no blacklist of filenames.
		/// </summary>
		public IEnumerable<string> InitializeAndReturnNonDeletedFilenamesFromLastRun(
			string argBasePathForSavingTerminationDetectionFiles,
			string argBsodDetectionFilename,
			params string[] argFilenames
		)
		{
			// One blank filename rejects the whole call before anything on disk is touched.
			if (string.IsNullOrWhiteSpace(argBasePathForSavingTerminationDetectionFiles) ||
			    argFilenames == null ||
			    string.IsNullOrWhiteSpace(argBsodDetectionFilename) ||
			    !Array.TrueForAll(argFilenames, s => !string.IsNullOrWhiteSpace(s))
			   )
			{
				throw new ArgumentException();
			}

			m_rootDirectory = argBasePathForSavingTerminationDetectionFiles;
			m_fileNames = new List<string>(argFilenames);

			try
			{
				if (!Directory.Exists(m_rootDirectory))
				{
					Directory.CreateDirectory(m_rootDirectory);
				}
			}
			catch (Exception ex)
			{
				throw new ArgumentException("Failed to create crash detector folder", ex);
			}

			var nonDeletedFilenameList = new List<string>();

			// Based on existing files, create new ones immediately (so that if the new ones still exist even in the
			// event of a crash, they'll be there next time around)
			try
			{
				// Each leftover file is recorded and deleted before it is recreated, so the
				// returned list holds only files left by the previous run. LastRunDate ends up as
				// the write time of the last leftover file in argument order.
				foreach (string filename in argFilenames)
				{
					string fullPath = GetFullPath(filename);
					if (File.Exists(fullPath))
					{
						LastRunDate = File.GetLastWriteTime(fullPath);

						nonDeletedFilenameList.Add(filename);
						File.Delete(fullPath);
					}

					// We'll keep the files open as a cross-process mutex functionality, signifying a successful running app 
					// that doesn't crash and therefore doesn't perform the exit-ritual, on the next run this app can detect 
					// whichever files that exist so should be closed before exiting is done, which is an indication of a hard crash.
					CreateFile(fullPath);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to create crash detector file(s)", ex);
			}

			// Create/Touch BSOD file, ensure it stays alive as long as the computer is running
			try
			{
				// A surviving BSOD file means the previous session ended without its handle being
				// closed.
				string filename = GetFullPath(argBsodDetectionFilename);
				if (File.Exists(filename))
				{
					// We know it was running but did not get terminated regularly
					File.Delete(filename);
					nonDeletedFilenameList.Add(argBsodDetectionFilename);
				}

				// Create a file that can't be deleted until process exits
				var fs = new FileStream(filename, FileMode.CreateNew, FileAccess.Write, FileShare.Read, 1, FileOptions.WriteThrough | FileOptions.DeleteOnClose);
				fs.WriteByte(0);
				fs.Flush();
				// The stream stays referenced in the static list so the handle, and therefore the
				// file, lives as long as the process.
				s_KeepAliveWhileRunning.Add(fs);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to create crash detector file(s)", ex);
			}

			// May mix regular names and the BSOD name. An empty list means the previous run left
			// nothing behind.
			return nonDeletedFilenameList;
		}

		/// <summary>
		/// Returns an empty string until initialization has set the root directory.
		/// </summary>
		public string GetFullPath(string argFilename)
		{
			if (m_rootDirectory == null)
			{
				return string.Empty;
			}

			return Path.Combine(m_rootDirectory, argFilename);
		}

		private static void CreateFile(string argFilePath)
		{
			using(FileStream fs = File.Create(argFilePath, 1, FileOptions.WriteThrough))
			{
				fs.WriteByte(1);
			}

			// Grant all users the ability to delete this detector file if the app is updated as a result of this crash
			SecurityHelper.TryApplyAccessControlRightsToFileForEveryone(argFilePath, Log.TraceLevel.Trace);
		}

		private void DeleteFile(string argFilePath, string argErrorContext)
		{
			try
			{
				if (File.Exists(argFilePath))
				{
					File.Delete(argFilePath);
				}
			}
			catch(Exception ex)
			{
				Log.LogException(Log.TraceLevel.Normal, Log.TraceTag.Application, ex, "ERROR : " + argErrorContext + " : " + argFilePath);
			}
		}

		/// <summary>
		/// Does nothing before initialization. Failures are logged, not thrown.
		/// </summary>
		public void DeleteFile(string filename)
		{
			if (!string.IsNullOrWhiteSpace(m_rootDirectory))
			{
				DeleteFile(GetFullPath(filename), "Failed to delete termination detector file: " + filename);
			}
		}

		/// <summary>
		/// Disposing each stream also deletes its BSOD file because of DeleteOnClose.
		/// </summary>
		public static void ClearKeepAliveListForUnitTests()
		{
			foreach (var fileStream in s_KeepAliveWhileRunning)
			{
				fileStream.Dispose();
			}

			s_KeepAliveWhileRunning.Clear();
		}
	}
}
