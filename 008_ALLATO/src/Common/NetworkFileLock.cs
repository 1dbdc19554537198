/*
 * Uses the existence of a file named after the target plus ".lock" as a lock. ObtainLock returns a
 * holder, or null when the lock cannot be taken. Disposing the holder closes the stream and
 * thereby deletes the lock file.
 */
using System.IO;


namespace ALLATO.Common
{
  class NetworkFileLock : System.IDisposable
  {
    private const string LockFileExtension = ".lock";

    private readonly FileStream mLockFile;
    private readonly StreamWriter mStreamWriter;


    private NetworkFileLock(FileStream lockFile, StreamWriter streamWriter)
    {
      this.mLockFile = lockFile;
      this.mStreamWriter = streamWriter;
    }


    public static NetworkFileLock ObtainLock(string filePath)
    {
      string lockFilePath = filePath + LockFileExtension;
      try
      {
        // CreateNew fails if the lock file already exists, so ObtainLock then returns null.
        // DeleteOnClose removes the file when the stream is closed.
        var lockFile = new FileStream(lockFilePath, FileMode.CreateNew, FileAccess.Write,
          FileShare.None, 1, FileOptions.WriteThrough | FileOptions.DeleteOnClose);
        var streamWriter = new StreamWriter(lockFile);
        WriteTimeToLogfile(streamWriter);

        return new NetworkFileLock(lockFile, streamWriter);
      }
      catch
      {
        return null;
      }
    }


    private static void WriteTimeToLogfile(StreamWriter sw)
    {
      sw.WriteLine(System.DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss"));
    }


    public void Dispose()
    {
      this.mStreamWriter?.Dispose();
      this.mLockFile?.Dispose();
    }
  }
}
