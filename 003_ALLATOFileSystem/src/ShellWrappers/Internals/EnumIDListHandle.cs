using System;
using System.Runtime.InteropServices;

namespace ALLATO.FileSystem.ShellWrappers.Internals
{
	/// <summary>
	/// Enumerator for IDLists
	/// https://learn.microsoft.com/en-us/windows/win32/api/shlobj_core/nn-shlobj_core-ienumidlist
	/// Wrapper around the COM IEnumIDList object.
	/// </summary>
	internal class EnumIDListHandle : ALLATO.Framework.Disposable
	{
		#region properties..
		// IEnumIDList allows the user to enumerate the non-folder items in a folder.
		// A client object uses the methods in the IEnumIDList interface to enumerate
		// the items in the folder. The methods most commonly used are IEnumIDList::Clone,
		// IEnumIDList::Next, IEnumIDList::Release, IEnumIDList::Reset, and IEnumIDList::Skip.
		private Internals.COMInterfaces.IEnumIDList EnumIDList { get; set; }
		#endregion


		#region constructor..
		/// <summary>
		/// Takes ownership of the enumerator; it is released in ReleaseUnmanagedResources, so the
		/// caller must not release it again.
		/// </summary>
		internal EnumIDListHandle(Internals.COMInterfaces.IEnumIDList enumNativeHandle)
		{
			this.EnumIDList = enumNativeHandle;
		}
		#endregion


		#region public methods..
		// Retrieves the specified number of item identifiers in the enumeration sequence
		// and advances the current position by the number of items retrieved.
		internal bool Next(out Pidl child)
		{
			child = null;
			if (this.EnumIDList == null)
				return false;

			IntPtr pidl = IntPtr.Zero;
			try
			{
				// Asks for exactly one item per call, so the pidl slot holds at most one pointer
				// and pceltFetched is not checked.
				int hr = this.EnumIDList.Next(1, ref pidl, out int pceltFetched);
				if (hr == HRESULT.S_OK && pidl != IntPtr.Zero)
				{
					// A Pidl returned from Call to IEnumIDList::Next() is a relative Pidl for the 
					// folder we where enum'ing items in. We then have been asked to release this
					// pointer/memory too...confusing..so treated as a Pidl.PidlType.Child here.
					child = new Pidl(pidl, Pidl.PidlType.Child);
					// Zeroing the local hands ownership to the Pidl, so the finally block does not
					// free memory the Pidl now owns.
					pidl = IntPtr.Zero;		// Detach

					return true;
				}

				// S_FALSE means the sequence is exhausted; any pidl the call still wrote is freed
				// in the finally block.
				return false;
			}
			finally
			{
				if (pidl != IntPtr.Zero)
				{
					NativeMethods.Shell32Dll.ILFreePub(pidl);
				}
			}
		}


		// Creates a new item enumeration object with the same enumeration state as the 
		// current one. This allows the same enumeration to be accessed from two different
		// locations in the code.
		internal bool Clone(out EnumIDListHandle cloned)
		{
			cloned = null;
			if (this.EnumIDList == null)
				return false;

			// Starts out equal to the source so the finally block can tell whether Clone produced
			// a distinct object; the source must never be released here.
			COMInterfaces.IEnumIDList newEnum = EnumIDList;
			try
			{
				this.EnumIDList.Clone(ref newEnum);
				// A clone that is the same object as the source is treated as a failure, because
				// wrapping it would let two handles release one COM object.
				if (newEnum != null && !ReferenceEquals(this.EnumIDList, newEnum))
				{
					cloned = new EnumIDListHandle(newEnum);
					// Cleared so the finally block does not release the enumerator the new handle
					// now owns.
					newEnum = null;        // Detach

					return true;
				}

				// Failed
				return false;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				if ((newEnum != null) && !(ReferenceEquals(this.EnumIDList, newEnum)))
					Marshal.ReleaseComObject(newEnum);
			}
		}


		// Resets the enumeration sequence to the beginning.
		internal void Reset()
		{
			if (this.EnumIDList == null)
				return;

			try
			{
				this.EnumIDList.Reset();
			}
			catch (Exception error)
			{
				ALLATO.FileSystem.FileSystemLog.LogLineAndDebugFail(
					"Reset EnumIDList failed ({0} - {1})",
					error.ToString(), error.Message);
			}
		}


		// Skips over the specified number of elements in the enumeration sequence.
		internal bool Skip(int celt)
		{
			if (this.EnumIDList == null)
				return false;

			try
			{
				this.EnumIDList.Skip(celt);
				return true;
			}
			catch (Exception error)
			{
				ALLATO.FileSystem.FileSystemLog.LogLine(
					"Skip EnumIDList failed ({0} - {1})",
					error.ToString(), error.Message);
				return false;
			}
		}
		#endregion


		#region Dispose..
		protected override void ReleaseUnmanagedResources()
		{
			if (this.EnumIDList != null)
			{
				COMInterfaces.IEnumIDList it = this.EnumIDList;
				// Nulled before release so a repeated dispose, or any call after dispose, sees
				// null and returns early.
				this.EnumIDList = null;

				Marshal.ReleaseComObject(it);
			}

			base.ReleaseUnmanagedResources();
		}
		#endregion
	}
}
