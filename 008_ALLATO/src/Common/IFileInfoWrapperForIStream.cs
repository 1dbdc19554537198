/*
 * Presents a COM IStream as an IFileInfo so it can be handed to code that expects a file. Its name
 * is generated from a GUID and a given extension, and its path comes from the supplied directory.
 * Position and length are read through Seek, which maps .NET SeekOrigin values onto IStream seek
 * calls. Many IFileInfo members answer with fixed values or throw NotImplementedException.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using ALLATO.FileSystem;
using ALLATO.FileSystem.Enums;

namespace ALLATO.Common
{
  public class IFileInfoWrapperForIStream : IFileInfo
  {
    /// <summary>
    /// The stream is kept as given, and nothing in this class releases or closes it.
    /// </summary>
    public readonly IStream Stream;

    /// <summary>
    /// Caches the stream length, filled the first time Length is read.
    /// </summary>
    private long? mLenght;

    #region Constructor

    /// <summary>
    /// The stream argument is taken by ref, but only its value is stored. The name gets a braced
    /// GUID appended, such as IFileInfoWrapperForIStream_dummy_name{…}, so each wrapper has a
    /// distinct FileName.
    /// </summary>
    public IFileInfoWrapperForIStream(ref IStream stream, IDirectoryInfo directoryInfo, string fakeExtension)
    {
      Stream = stream;
      this.Directory = directoryInfo;
      this.FileNameWithoutExtension = "IFileInfoWrapperForIStream_dummy_name" + System.Guid.NewGuid().ToString("B");
      this.Extension = fakeExtension;
    }

    #endregion

    #region Stream functions

    public long Length
    {
      get
      {
        // The length is measured once by seeking to the end and then back to the saved position,
        // so the caller's position is unchanged. Later growth of the stream is not seen.
        if (!this.mLenght.HasValue)
        {
          long length = 0,
               oldPos = this.Position;

          this.Seek(0, SeekOrigin.Begin);
          length = this.Seek(0, SeekOrigin.End);
          this.Seek(oldPos, SeekOrigin.Begin);

          this.mLenght = length;
        }

        return this.mLenght.Value;
      }
    }

    public long Position
    {
      get
      {
        // Seeking zero bytes from the current point returns the current position without moving
        // it.
        return this.Seek(0, SeekOrigin.Current);
      }

      set
      {
        this.Seek(value, SeekOrigin.Begin);
      }
    }

    public long Seek(long offset, SeekOrigin origin)
    {
      // The private STREAM_SEEK values 0, 1 and 2 are the origin codes that IStream.Seek takes as
      // an int.
      STREAM_SEEK dwOrigin;
      switch (origin)
      {
        case SeekOrigin.Begin:
          dwOrigin = STREAM_SEEK.STREAM_SEEK_SET;
          break;
        case SeekOrigin.Current:
          dwOrigin = STREAM_SEEK.STREAM_SEEK_CUR;
          break;
        case SeekOrigin.End:
          dwOrigin = STREAM_SEEK.STREAM_SEEK_END;
          break;
        default:
          throw new IOException("IStreamAsStream: Unknown search origin");
      }

      long result = 0;
      IntPtr ptr = IntPtr.Zero;
      // IStream.Seek writes the new 64-bit position through a pointer. Eight bytes of COM memory
      // are allocated for it and freed in finally, even when Seek throws.
      ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(long)));
      try
      {
        Stream.Seek(offset, (int)dwOrigin, ptr);
        result = Marshal.ReadInt64(ptr);
      }
      finally
      {
        if (ptr != IntPtr.Zero)
          Marshal.FreeCoTaskMem(ptr);
      }
      return result;
    }

    #endregion

    #region IFileInfo Members

    /// <summary>
    /// Returns null instead of an operation to wait on.
    /// </summary>
    public IExtendedAsyncResult BeginRefresh(IntPtr window, CancellationToken cancellationToken)
    {
      return null;
    }

    /// <summary>
    /// The wrapper offers no writing, so it reports read-only, and Create does nothing and returns
    /// false.
    /// </summary>
    public bool IsReadOnly
    {
      get
      {
        return true;
      }
    }

    public bool IsDisposed
    {
      get
      {
        return false;
      }
    }

    public bool Create()
    {
      return false;
    }

    public string FileName
    {
      get
      {
        // Joins the generated name and the fake extension with a dot, for example name + "." +
        // "jpg". The setter ignores its value.
        return this.FileNameWithoutExtension + "." + this.Extension;
      }

      set
      {
      }
    }

    public bool HasIStreamAttribute
    {
      get
      {
        return false;
      }
    }

    public bool HasIStorageAttribute
    {
      get
      {
        return false;
      }
    }

    public string PathRoot
    {
      get
      {
        return System.IO.Path.GetPathRoot(FullpathFileName);
      }
    }

    public string RelativePath
    {
      get
      {
        // Drops as many characters from the full path as the root has. For example, C:\Temp\x.jpg
        // with root C:\ gives Temp\x.jpg.
        var root = PathRoot;
        var full = System.IO.Path.GetFullPath(FullpathFileName);
        var rel = full.Skip(root.Length).ToArray();
        return new string(rel);
      }
    }

    public string PathRootUNC
    {
      get
      {
        return this.PathRoot;
      }
    }

    public string RelativePathUNC
    {
      get
      {
        return this.RelativePath;
      }
    }

    public void ValidateOfflineState()
    {
    }
    #endregion

    #region IFileInfo Properties
    public string Path
    {
      get
      {
        // The path comes from the supplied IDirectoryInfo, so a null directoryInfo makes this
        // property and every path built from it throw.
        return this.Directory.FileSystemPath;
      }
    }

    public string UNCPath
    {
      get
      {
        return this.Path;
      }
    }

    public IDirectoryInfo Directory
    {
      get; private set;
    }

    public string FileNameWithoutExtension
    {
      get; private set;
    }

    public string Extension
    {
      get; set;
    }

    public string FullpathFileName
    {
      get
      {
        return System.IO.Path.Combine(this.Path, this.FileName);
      }
    }

    public string FullpathDisplayFileName
    {
      get
      {
        return this.FullpathFileName;
      }
    }

    public bool HasIsSlowAttribute
    {
      get
      {
        return false;
      }
    }

    public bool IsCoFile
    {
      get
      {
        return true;
      }
    }

    public bool IsOnline
    {
      get
      {
        return true;
      }
    }

    public bool Exist
    {
      get
      {
        return true;
      }
    }

    public bool IsInvalid
    {
      get
      {
        return true;
      }
    }

    public event System.EventHandler LockStateChanged;

    public event IFileSystemInfoNotificationHandler ItemChanged;

    #endregion

    #region Functions not implemented
#pragma warning disable CS0067 // The event is never used

    public DateTime? DateModified
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public IDirectoryInfo Parent
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public Bitmap Image
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public bool IsRoot
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public void ValidateOfflineState(IntPtr window)
    {
      throw new NotImplementedException();
    }

    public bool IsFileSystemItem
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public string FileSystemPath
    {
      get
      {
        // Returns only the file name, not a full path.
        return this.FileName;
      }
    }

    public string ParsingPath
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public string DisplayPath
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public string DisplayName
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public string ParsingName
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public bool IsLocked
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public ItemLockType Locks
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public IDisposable Lock(ItemLockType type)
    {
      throw new NotImplementedException();
    }

    public void ValidateOfflineState(IntPtr window, CancellationToken token)
    {
      throw new NotImplementedException();
    }

    public void ReleaseResources()
    {
    }

    public IFileSystem FileSystem
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    /// <summary>
    /// The interface's LockStateChanged event is implemented explicitly and throws on subscribe or
    /// unsubscribe. It is separate from the public LockStateChanged event declared above.
    /// </summary>
    event IFileSystemInfoLockStateChangedHandler IFileSystemInfo.LockStateChanged
    {
      add
      {
        throw new NotImplementedException();
      }

      remove
      {
        throw new NotImplementedException();
      }
    }

    public string ImageIdentifier
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    #endregion

    public void Refresh(IntPtr window, CancellationToken cancellationToken)
    {
    }

    private enum STREAM_SEEK
    {
      STREAM_SEEK_SET = 0,
      STREAM_SEEK_CUR = 1,
      STREAM_SEEK_END = 2,
    }
  }
}
