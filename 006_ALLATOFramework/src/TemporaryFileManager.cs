#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ALLATO.Common.Helpers;
using ALLATO.Framework.IO;
using GARTARO.ResharperAnnotations;

#endregion

namespace ALLATO.Framework
{
  /// <summary>
  /// This class provides file and directory management for temporary assets, including cleanup of those assets.
  /// </summary>
  public class TemporaryFileManager : ITemporaryFileManager
  {
    private readonly string m_tempPath;
    public readonly ManualResetEventSlim WaitForOldTempFilesToBeDeleted = new ManualResetEventSlim(false);

    public TemporaryFileManager(string argTempSubfolderName)
    {
      string tempDir = Path.GetTempPath();

      // Existing folders with this prefix are collected before the new one is chosen, so they are
      // the ones handed to the background cleanup, and the new folder is never among them.
      List<string> subs = Directory.GetDirectories(tempDir, argTempSubfolderName + "*").ToList();
      int folderNumber = 1;
      // Picks the first numbered name not yet taken; with name1 and name2 present, name3 is used.
      do
      {
        m_tempPath = Path.Combine(tempDir, argTempSubfolderName) + folderNumber;
        folderNumber++;
      } while (subs.Any(s => s.Equals(m_tempPath, StringComparison.OrdinalIgnoreCase)));

      Directory.CreateDirectory(m_tempPath);

      // Previously, we made sure the temp files were deleted at program start.
      // But this would cause our PSDs for Photoshop file truncation bug to regain their full size.
      // So instead we spin up a separate thread to delete them asynchronously
      // while wasting as few resources as possible, so common users are not bothered by it.
      var lowestPriorityThreadStart = new Thread(new ParameterizedThreadStart(DeleteAllOldTempDirectoriesAtLowPriorityThread)) { Priority = ThreadPriority.Lowest, Name = "Delete old temp files in the background", IsBackground = true };
      // Old folders are deleted on a low-priority background thread, so startup does not wait for
      // it; callers that need the deletion finished must wait on the event.
      lowestPriorityThreadStart.Start(subs);
    }

    public string GetTempSubDirectory()
    {
      try
      {
        // A fresh GUID name makes each subfolder unique, so concurrent callers do not share a
        // directory.
        string newTempSubDir = Path.Combine(m_tempPath, Guid.NewGuid().ToString());
        if (!Directory.Exists(newTempSubDir))
        {
          Directory.CreateDirectory(newTempSubDir);
        }

        return newTempSubDir;
      }
      catch (Exception e)
      {
        Log.LogException(Log.TraceLevel.Information, Log.TraceTag.Persistency, e, "Error: Failed creating temp directory - will return null");
      }

      // Failure is logged and signalled by null, so callers must check the result.
      return null;
    }

    public string GetTempFile()
    {
      string tempFileName = PathHelper.FindFreeFilename(Path.Combine(m_tempPath, Guid.NewGuid().ToString() + ".tmp"));

      // The root folder is recreated if it was removed, for example after deleting all temp files.
      if (!Directory.Exists(m_tempPath))
      {
        Directory.CreateDirectory(m_tempPath);
      }

      using (File.Create(tempFileName))
      {
        //close file stream
      }

      return tempFileName;
    }

    private void DeleteAllOldTempDirectoriesAtLowPriorityThread(object argDirectories)
    {
      if (argDirectories == null)
      {
        Log.LogLineApplication("Directories were null when deleting old temp directories.");
        return;
      }

      using (new LowIOPriorityHelper())
      {
        foreach (string dir in (IEnumerable<string>)argDirectories)
        {
          TryToDeleteDirectory(dir);
        }
      }

      // Set only after every folder was tried; the early return on a null argument never sets it,
      // so a waiter would block.
      WaitForOldTempFilesToBeDeleted.Set();
    }

    public void TryToDeleteAllTempFiles()
    {
      TryToDeleteDirectory(m_tempPath);
    }

    /// <summary>
    /// All failures are logged and swallowed, so a folder still in use is left for a later run.
    /// </summary>
    private static void TryToDeleteDirectory(string argDir)
    {
      try
      {
        if (!Directory.Exists(argDir))
          return;

        Log.LogLineApplication($"Cleaning up temporary files in {argDir} ...");
        Directory.Delete(argDir, true);
        Log.LogLineApplication("Temporary file clean up completed");
      }
      catch (Exception e)
      {
        Log.LogException(Log.TraceLevel.Information, Log.TraceTag.Application, e, "Warning: TemporaryFileManager couldn't delete temporary files from last run in " + argDir);
      }
    }
  }
}
