using System;
using System.Runtime.InteropServices;
using ALLATO.FileSystem.ShellWrappers.NativeMethods;

namespace ALLATO.FileSystem.ShellWrappers
{
	/// <summary>
	/// Owns a shell item id list (PIDL) and frees it with ILFree when released. Equality compares
	/// the id lists, not the handles.
	/// </summary>
	internal sealed class Pidl : SafeHandle
	{
		/// <summary>
		/// Valid: an absolute id list from the desktop. Relative: relative to the folder it was
		/// parsed in. Child: a single id from a folder enumeration. Simple: built from a path
		/// without asking the file system (the item may not exist).
		/// </summary>
		internal enum PidlType
		{
			Valid,
			Relative,
			Child,
			Simple
		}

		internal Pidl(IntPtr pidl, PidlType type)
			: base(IntPtr.Zero, true)
		{
			SetHandle(pidl);
			Type = type;
		}

		public PidlType Type { get; }

		public bool IsSimple => Type == PidlType.Simple;

		public override bool IsInvalid => handle == IntPtr.Zero;

		/// <summary>
		/// Adds a reference that the caller balances with DangerousRelease when the value is not
		/// zero. Zero once the Pidl is closed.
		/// </summary>
		internal IntPtr Handle
		{
			get
			{
				if (IsClosed || IsInvalid)
					return IntPtr.Zero;

				bool added = false;
				try
				{
					DangerousAddRef(ref added);
				}
				catch (ObjectDisposedException)
				{
					return IntPtr.Zero;
				}

				return added ? handle : IntPtr.Zero;
			}
		}

		protected override bool ReleaseHandle()
		{
			Shell32Dll.ILFreePub(handle);
			return true;
		}

		/// <summary>
		/// The copy keeps the type and owns its own memory. Null for a closed Pidl.
		/// </summary>
		public Pidl Clone()
		{
			IntPtr pidl = Handle;
			if (pidl == IntPtr.Zero)
				return null;

			try
			{
				return new Pidl(Shell32Dll.ILClonePub(pidl), Type);
			}
			finally
			{
				DangerousRelease();
			}
		}

		/// <summary>
		/// Items with file system paths are compared by path, ignoring case; others by id list.
		/// </summary>
		public static bool IsPointingSameFileSystemItem(Pidl pidl1, Pidl pidl2)
		{
			if (ReferenceEquals(pidl1, pidl2))
				return true;
			if (ReferenceEquals(pidl1, null) || ReferenceEquals(pidl2, null))
				return false;

			if (Shell32Dll.SHGetPathFromIDList(pidl1, out string path1) && Shell32Dll.SHGetPathFromIDList(pidl2, out string path2))
				return FileSystemUtilities.ArePathsEqual(path1, path2);

			return pidl1 == pidl2;
		}

		public static bool operator ==(Pidl pidl1, Pidl pidl2)
		{
			if (ReferenceEquals(pidl1, pidl2))
				return true;
			if (ReferenceEquals(pidl1, null) || ReferenceEquals(pidl2, null))
				return false;

			return Shell32Dll.ILIsEqualPub(pidl1, pidl2);
		}

		public static bool operator !=(Pidl pidl1, Pidl pidl2)
		{
			return !(pidl1 == pidl2);
		}

		public override bool Equals(object obj)
		{
			return obj is Pidl other && this == other;
		}

		/// <summary>
		/// Hashes the id list bytes, so equal id lists give equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			IntPtr pidl = Handle;
			if (pidl == IntPtr.Zero)
				return 0;

			try
			{
				var bytes = new byte[Shell32Dll.ILGetSizePub(pidl)];
				Marshal.Copy(pidl, bytes, 0, bytes.Length);

				unchecked
				{
					int hash = 17;
					foreach (byte b in bytes)
						hash = hash * 31 + b;
					return hash;
				}
			}
			finally
			{
				DangerousRelease();
			}
		}
	}
}
