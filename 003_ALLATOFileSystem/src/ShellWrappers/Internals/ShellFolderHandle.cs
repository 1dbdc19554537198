using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ALLATO.FileSystem.ShellWrappers.Internals
{
	/// <summary>
	/// Handle to a Shell folders COM object.
	/// Wrapper around the Com interface IShellFolder.
	/// You call BindToIShellFolder to get a ShellFolderHandle for a folder or a sub-folder 
	/// of the current (this) ShellFolderHandle.
	/// The IShellFolder interface is implemented by objects that manage subfolders. It exposes
	/// methods that enumerate the contents of a folder, compare the items within a folder, 
	/// create new folder objects, and provide user interface elements, and so on.
	/// This interface must be implemented by all namespace extensions when they create
	/// new folders.
	/// https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/nn-shobjidl_core-ishellfolder
	/// </summary>
	internal sealed class ShellFolderHandle : ALLATO.Framework.Disposable
	{
		#region properties..
		private Internals.COMInterfaces.IShellFolder ShellFolder { get; set; }
		#endregion


		#region constructor..
		internal ShellFolderHandle(Internals.COMInterfaces.IShellFolder shellFolder)
		{
			this.ShellFolder = shellFolder;
		}
		#endregion


		#region public methods..
		internal bool ParseDisplayName(IntPtr hwnd, IntPtr pbc, string pszDisplayName, out Pidl pidl, ref SFGAO pdwAttributes)
		{
			pidl = null;
			if (this.ShellFolder == null)
				return false;

			IntPtr pidlParsed = IntPtr.Zero;
			// Attributes are passed in as a mask and come back as the values found; the caller's
			// value changes only on success.
			uint attrs = (uint)pdwAttributes;

			try
			{
				int hr = this.ShellFolder.ParseDisplayName(
					hwnd, pbc, pszDisplayName, 0, out pidlParsed, ref attrs);
				if (hr == HRESULT.S_OK && pidlParsed != IntPtr.Zero)
				{
					// Marked Relative because the parsed pidl is relative to this folder, not
					// absolute.
					pidl = new Pidl(pidlParsed, Pidl.PidlType.Relative);
					// Zeroed so the finally block does not free memory the Pidl now owns.
					pidlParsed = IntPtr.Zero;        // Detach
					pdwAttributes = (SFGAO)attrs;

					return true;
				}
				return false;
			}
			finally
			{
				if (pidlParsed != IntPtr.Zero)
				{
					NativeMethods.Shell32Dll.ILFreePub(pidlParsed);
				}
			}
		}


		internal EnumIDListHandle EnumObjects(IntPtr hwnd, SHCONTF grfFlags)
		{
			if (this.ShellFolder == null)
				return null;

			Internals.COMInterfaces.IEnumIDList enumIDList = null;
			try
			{
				int hr = this.ShellFolder.EnumObjects(hwnd, (int)grfFlags, out enumIDList);
				if (hr == HRESULT.S_OK && enumIDList != null)
				{
					EnumIDListHandle enumHandle = new EnumIDListHandle(enumIDList);
					// Ownership passes to the handle; clearing the local keeps the finally block
					// from releasing it.
					enumIDList = null;

					return enumHandle;
				}
				return null;
			}
			finally
			{
				if (enumIDList != null)
					Marshal.ReleaseComObject(enumIDList);
			}
		}


		// Retrieves the display name for the specified file object or subfolder.
		internal bool GetDisplayNameOf(Pidl child, SHGDN flags, out string name)
		{
			name = string.Empty;
			if (this.ShellFolder == null)
				return false;

			if (child == null)
				return false;

			// Reading Handle appears to add a reference to the Pidl, which the finally block
			// balances with DangerousRelease only when a non-zero pointer came back.
			IntPtr pidlChild = child.Handle;
			try
			{
				if (pidlChild == IntPtr.Zero)
				{
					// Since already disposed
					return false;
				}

				NativeMethods.ShlwApiDll.STRRET strStr;
				int hr = this.ShellFolder.GetDisplayNameOf(pidlChild, flags, out strStr);
				if (hr == HRESULT.S_OK)
					return NativeMethods.ShlwApiDll.StrRetToBSTRPub(ref strStr, pidlChild, out name);
			}
			finally
			{
				if (pidlChild != IntPtr.Zero)
					child.DangerousRelease();
			}
			return false;
		}


		// Gets the attributes for an object stored in a folder.
		public bool GetAttributesOf(Pidl child, ref SFGAO attributes)
		{
			if (this.ShellFolder == null)
				return false;
			if (child == null)
				return false;
			// Checked up front so a disposed Pidl is rejected before Handle is read.
			if (child.IsInvalid || child.IsClosed)
				return false;

			IntPtr pidl = child.Handle;
			try
			{
				if (pidl != IntPtr.Zero)
				{
					IntPtr[] children = { pidl };
					// Only one child is passed, so the result is the attributes of that single
					// item.
					return ShellFolder.GetAttributesOf((uint)1, children, ref attributes) == HRESULT.S_OK;
				}
				else
					return false;
			}
			finally
			{
				if (pidl != IntPtr.Zero)
					child.DangerousRelease();
			}
		}


		// Retrieves an OLE interface that can be used to carry out actions on the
		// specified file objects or folders.
		private bool BindToObject(Pidl child, IntPtr pbc, ref Guid riid, out IntPtr ppvOut)
		{
			ppvOut = IntPtr.Zero;
			if (this.ShellFolder == null)
				return false;
			if (child == null)
				return false;

			IntPtr pidl = child.Handle;
			try
			{
				// The pidl is passed even when zero; the call then fails and no release is made.
				return (this.ShellFolder.BindToObject(pidl, pbc, ref riid, out ppvOut) == HRESULT.S_OK);
			}
			finally
			{
				if (pidl != IntPtr.Zero)
				{
					child.DangerousRelease();
				}
			}
		}


		// Gets a new ShellFolderHandle COM object for the sub-folder of the
		// current folder represented by this.
		internal ShellFolderHandle BindToIShellFolder(Pidl child, IntPtr pbc)
		{
			ShellFolderHandle handle = null;

			IntPtr ppvOut = IntPtr.Zero;
			Guid riid = typeof(Internals.COMInterfaces.IShellFolder).GUID;
			if (this.BindToObject(child, pbc, ref riid, out ppvOut) && (ppvOut != IntPtr.Zero))
			{
				Internals.COMInterfaces.IShellFolder shellFolder =
					(Internals.COMInterfaces.IShellFolder)
					Marshal.GetTypedObjectForIUnknown(ppvOut, typeof(Internals.COMInterfaces.IShellFolder));
				// GetTypedObjectForIUnknown adds its own reference, so the raw pointer from
				// BindToObject is released here to avoid a leak.
				Marshal.Release(ppvOut);

				if (shellFolder != null)
				{
					handle = new ShellFolderHandle(shellFolder);
				}
			}
			return handle;
		}


		// Gets a new ShellItemHandle COM object for the sub-folder of the
		// current folder represented by this.
		internal ShellItemHandle BindToIShellItem(Pidl child, IntPtr pbc)
		{
			ShellItemHandle handle = null;

			IntPtr ppvOut = IntPtr.Zero;
			Guid riid = typeof(Internals.COMInterfaces.IShellItem).GUID;
			if (this.BindToObject(child, pbc, ref riid, out ppvOut) && (ppvOut != IntPtr.Zero))
			{
				Internals.COMInterfaces.IShellItem shellItem =
					(Internals.COMInterfaces.IShellItem)
					Marshal.GetTypedObjectForIUnknown(ppvOut, typeof(Internals.COMInterfaces.IShellItem));
				Marshal.Release(ppvOut);

				if (shellItem != null)
				{
					handle = new ShellItemHandle(shellItem);
				}
			}
			return handle;
		}


		// Gets an OLE interface the specified file objects or folders
		private bool GetUIObjectOf(IntPtr hwndOwner, ref Guid riid, out IntPtr ppvOut, params Pidl[] children)
		{
			ppvOut = IntPtr.Zero;
			if (this.ShellFolder == null)
				return false;
			if (children == null)
				return false;

			// Pointers are added in the same order as children, so handles[i] lines up with
			// children[i] in the finally block.
			List<IntPtr> handles = new List<nint>(children.Length);
			try
			{
				foreach (Pidl child in children)
				{
					if (child == null)
						return false;

					IntPtr pidl = child.Handle;
					if (pidl == IntPtr.Zero)
					{
						// Sorted out in the finally block
						return false;
					}

					handles.Add(pidl);
				}

				// The full children count is passed, which matches the handles array because any
				// null or zero pidl returns before this call.
				uint hr = ShellFolder.GetUIObjectOf(
				   hwndOwner, children.Length, handles.ToArray(), ref riid, IntPtr.Zero, out ppvOut);

				return (hr == HRESULT.S_OK);
			}
			finally
			{
				if (handles != null)
				{
					for (int i = 0; i < handles.Count; i++)
					{
						if (handles[i] != IntPtr.Zero)
						{
							children[i].DangerousRelease();
						}
					}
				}
			}
		}


		// Gets a new ExtractIconHandle for the sub-folder of the
		// current folder represented by this.
		internal ExtractIconHandle GetUIObjectOfExtractIconHandle(IntPtr hwndOwner, Pidl pidl)
		{
			ExtractIconHandle extractIconHandle = null;

			IntPtr ppvOut = IntPtr.Zero;
			Guid riid = typeof(Internals.COMInterfaces.IExtractIcon).GUID;
			if (this.GetUIObjectOf(hwndOwner, ref riid, out ppvOut, new Pidl[] { pidl })
				&& (ppvOut != IntPtr.Zero))
			{
				Internals.COMInterfaces.IExtractIcon extractIcon =
					(Internals.COMInterfaces.IExtractIcon)
					Marshal.GetTypedObjectForIUnknown(ppvOut, typeof(Internals.COMInterfaces.IExtractIcon));
				// The raw pointer's reference is dropped once the runtime wrapper holds its own.
				Marshal.Release(ppvOut);

				if (extractIcon != null)
				{
					extractIconHandle = new ExtractIconHandle(extractIcon);
				}
			}
			return extractIconHandle;
		}
		#endregion


		#region Dispose..
		protected override void ReleaseUnmanagedResources()
		{
			if (this.ShellFolder != null)
			{
				Internals.COMInterfaces.IShellFolder it = this.ShellFolder;
				this.ShellFolder = null;

				Marshal.ReleaseComObject(it);
			}

			base.ReleaseUnmanagedResources();
		}
		#endregion
	}
}
