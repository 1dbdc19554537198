/*
 * Wraps one IShellItem COM reference and turns its calls into bool or null results instead of
 * HRESULTs. GetParent, BindToShellFolder and BindToExtractIcon each return a new wrapper that owns
 * its own COM reference, so the caller must dispose it separately from this handle. Once disposed,
 * ShellItem is null and every method returns false or null without touching COM.
 */
using System;
using System.Runtime.InteropServices;
using ALLATO.FileSystem.ShellWrappers.Internals.COMInterfaces;

namespace ALLATO.FileSystem.ShellWrappers.Internals
{
	/// <summary>
	/// Wrapper around the Com interface IShellItem.
	/// The IShellItem interface represents a Shell item.
	/// https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/nn-shobjidl_core-ishellitem
	/// </summary>
	internal class ShellItemHandle : ALLATO.Framework.Disposable
	{
		#region properties..
		private Internals.COMInterfaces.IShellItem ShellItem { get; set; }

		// Defines a Shell item handler ID GUID (BHID) that maps to the IShellFolder interface.
		private static readonly Guid BHID_SFObject = new Guid(
				0x3981e224, 0xf559, 0x11d3,
				0x8e, 0x3a, 0x0,
				0xc0, 0x4f, 0x68,
				0x37, 0xd5
			);

		// Defines a Shell item handler ID GUID (BHID) that maps to the 
		// Com object IExtractIcon interface (in the current target folder).
		private static readonly Guid BHID_SFUIObject = new Guid(
				0x3981e225, 0xf559, 0x11d3,
				0x8e, 0x3a, 0x0,
				0xc0, 0x4f, 0x68,
				0x37, 0xd5
			);

		#endregion


		#region constructor..
		internal ShellItemHandle(Internals.COMInterfaces.IShellItem shellItem)
		{
			this.ShellItem = shellItem;
		}
		#endregion

		#region public methods..
		/// <summary>
		/// Two handles that are both disposed count as equal, and a disposed handle never equals a
		/// live one. Otherwise they are equal only when COM returns S_OK with order 0, so any other
		/// HRESULT means not equal.
		/// </summary>
		internal bool Compare(ShellItemHandle other, SICHINTF flags)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			if (this.ShellItem == null && other.ShellItem == null)
				return true;

			if (this.ShellItem == null)
				return false;

			if (other.ShellItem == null)
				return false;

			int hr = this.ShellItem.Compare(other.ShellItem, (uint)flags, out int order);
			return hr == HRESULT.S_OK && order == 0;
		}


		internal bool GetAttributes(SFGAO attributesMask, out SFGAO attributes)
		{
			attributes = (SFGAO)0;
			if (this.ShellItem == null)
				return false;

			int hr = this.ShellItem.GetAttributes((uint)attributesMask, out uint attrs);
			// S_FALSE is accepted as well as S_OK, so the attributes COM wrote out are still
			// returned in both cases.
			if ((hr != HRESULT.S_OK) && (hr != HRESULT.S_FALSE))
				return false;
			attributes = (SFGAO)attrs;

			return true;
		}


		internal bool GetDisplayName(SIGDN sigdnName, out string name)
		{
			name = string.Empty;

			if (this.ShellItem == null)
				return false;

			// The string buffer is allocated by COM, so the finally block frees it with
			// FreeCoTaskMem on every path, including when hr fails but a pointer came back.
			IntPtr strPtr = IntPtr.Zero;
			try
			{
				int hr = this.ShellItem.GetDisplayName(sigdnName, out strPtr);
				if (hr == HRESULT.S_OK && strPtr != IntPtr.Zero)
				{
					name = Marshal.PtrToStringAuto(strPtr);
					return true;
				}
				return false;
			}
			finally
			{
				if (strPtr != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(strPtr);
				}
			}
		}


		// Gets an IShellItem interface for an item's parent.
		internal ShellItemHandle GetParent()
		{
			if (this.ShellItem == null)
				return null;

			COMInterfaces.IShellItem parent = null;
			// A parent comes back wrapped in a new handle that owns that reference, and null is
			// returned when there is none.
			int hr = this.ShellItem.GetParent(out parent);
			if (hr == HRESULT.S_OK && parent != null)
				return new ShellItemHandle(parent);

			return null;
		}


		// Creates a new instance of a selected item's Shell folder object.
		internal ShellFolderHandle BindToShellFolder()
		{
			if (this.ShellItem == null)
				return null;

			IntPtr unknown = IntPtr.Zero;
			COMInterfaces.IShellFolder shellFolder = null;
			try
			{
				Guid iFace = typeof(Internals.COMInterfaces.IShellFolder).GUID;
				// BindToHandler hands back a raw interface pointer. GetTypedObjectForIUnknown
				// builds a runtime wrapper holding its own reference, so the finally block
				// releases the raw pointer whether or not wrapping worked.
				int hr = this.ShellItem.BindToHandler(IntPtr.Zero, BHID_SFObject, iFace, out unknown);
				if (hr == HRESULT.S_OK && unknown != IntPtr.Zero)
				{
					shellFolder =
						(Internals.COMInterfaces.IShellFolder)
						Marshal.GetTypedObjectForIUnknown(unknown, typeof(Internals.COMInterfaces.IShellFolder));
					if (shellFolder != null)
					{
						ShellFolderHandle handle = new ShellFolderHandle(shellFolder);
						// Setting the local to null keeps the finally block from releasing the
						// object the new handle now owns. It is released there only when handle
						// creation is not reached.
						shellFolder = null;         // transfer ownership successful. Detach.

						return handle;
					}
				}

				return null;
			}
			finally
			{
				if (unknown != IntPtr.Zero)
				{
					Marshal.Release(unknown);
				}

				if (shellFolder != null)
				{
					Marshal.ReleaseComObject(shellFolder);
				}
			}
		}


		// Gets access to icons for objects in a Shell folder.
		internal ExtractIconHandle BindToExtractIcon()
		{
			if (this.ShellItem == null)
				return null;

			IntPtr unknown = IntPtr.Zero;
			COMInterfaces.IExtractIcon extractIcon = null;
			try
			{
				Guid iFace = typeof(Internals.COMInterfaces.IExtractIcon).GUID;
				// Uses the same ownership steps as BindToShellFolder, but binds with
				// BHID_SFUIObject and asks for IExtractIcon.
				int hr = this.ShellItem.BindToHandler(IntPtr.Zero, BHID_SFUIObject, iFace, out unknown);
				if (hr == HRESULT.S_OK && unknown != IntPtr.Zero)
				{
					extractIcon =
						(Internals.COMInterfaces.IExtractIcon)
						Marshal.GetTypedObjectForIUnknown(unknown, typeof(Internals.COMInterfaces.IExtractIcon));
					if (extractIcon != null)
					{
						ExtractIconHandle handle = new ExtractIconHandle(extractIcon);
						extractIcon = null;         // transfer ownership successful. Detach.

						return handle;
					}
				}

				return null;
			}
			finally
			{
				if (unknown != IntPtr.Zero)
				{
					Marshal.Release(unknown);
				}

				if (extractIcon != null)
				{
					Marshal.ReleaseComObject(extractIcon);
				}
			}
		}
		#endregion


		#region Dispose..
		/// <summary>
		/// The property is cleared before release, so later calls return early and a second dispose
		/// does nothing.
		/// </summary>
		protected override void ReleaseUnmanagedResources()
		{
			if (this.ShellItem != null)
			{
				Internals.COMInterfaces.IShellItem it = this.ShellItem;
				this.ShellItem = null;

				Marshal.ReleaseComObject(it);
			}

			base.ReleaseUnmanagedResources();
		}
		#endregion
	}
}
