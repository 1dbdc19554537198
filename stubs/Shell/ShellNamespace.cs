// Stand-in for the Windows shell namespace (shell32's item id lists, IShellFolder, IShellItem and
// IEnumIDList objects), written over System.IO so the file system layer can run on real folders
// where there is no Windows shell. The namespace is shaped like the shell's: the desktop (empty id
// list) holds the Computer folder, which holds the root drive "/", under which every id is one
// path component.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ALLATO.FileSystem.ShellWrappers;
using ALLATO.FileSystem.ShellWrappers.Internals.COMInterfaces;
using ALLATO.FileSystem.ShellWrappers.NativeMethods;

namespace ShellStandIn
{
	/// <summary>
	/// Item id lists in the shell's layout: each id is a 16-bit byte count followed by the id's
	/// name in UTF-16; a zero count ends the list. Memory comes from the COM task allocator.
	/// </summary>
	internal static class IdList
	{
		public const string DesktopParsingName = "::{00021400-0000-0000-C000-000000000046}";
		public const string ComputerId = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
		public const string RootDrive = "/";

		public static string[] Read(IntPtr pidl)
		{
			var ids = new List<string>();
			if (pidl == IntPtr.Zero)
				return ids.ToArray();

			int offset = 0;
			while (true)
			{
				int cb = (ushort)Marshal.ReadInt16(pidl, offset);
				if (cb == 0)
					break;
				ids.Add(Marshal.PtrToStringUni(pidl + offset + 2, (cb - 2) / 2));
				offset += cb;
			}
			return ids.ToArray();
		}

		public static IntPtr Write(IEnumerable<string> ids)
		{
			var bytes = new List<byte>();
			foreach (string id in ids)
			{
				byte[] name = Encoding.Unicode.GetBytes(id);
				bytes.AddRange(BitConverter.GetBytes((ushort)(name.Length + 2)));
				bytes.AddRange(name);
			}
			bytes.Add(0);
			bytes.Add(0);

			IntPtr pidl = Marshal.AllocCoTaskMem(bytes.Count);
			Marshal.Copy(bytes.ToArray(), 0, pidl, bytes.Count);
			return pidl;
		}

		public static uint Size(IntPtr pidl)
		{
			if (pidl == IntPtr.Zero)
				return 0;
			int offset = 0;
			int cb;
			while ((cb = (ushort)Marshal.ReadInt16(pidl, offset)) != 0)
				offset += cb;
			return (uint)offset + 2;
		}

		/// <summary>
		/// Byte offset of the last id, or -1 for an empty list.
		/// </summary>
		public static int LastIdOffset(IntPtr pidl)
		{
			int offset = 0, last = -1, cb;
			while ((cb = (ushort)Marshal.ReadInt16(pidl, offset)) != 0)
			{
				last = offset;
				offset += cb;
			}
			return last;
		}

		public static string[] FromPath(string path)
		{
			if (string.IsNullOrEmpty(path))
				return null;

			path = path.Replace('\\', '/');
			if (!path.StartsWith(RootDrive))
				return new[] { path };

			var ids = new List<string> { ComputerId, RootDrive };
			ids.AddRange(path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
			return ids.ToArray();
		}

		/// <summary>
		/// Null for the desktop, the Computer folder and anything outside the root drive.
		/// </summary>
		public static string ToPath(string[] ids)
		{
			if (ids.Length < 2 || ids[0] != ComputerId || ids[1] != RootDrive)
				return null;

			return RootDrive + string.Join("/", ids.Skip(2));
		}

		public static bool IsDesktop(string[] ids) => ids.Length == 0;

		public static bool IsComputer(string[] ids) => ids.Length == 1 && ids[0] == ComputerId;
	}

	/// <summary>
	/// What the shell tells about one item: names, attributes and children.
	/// </summary>
	internal sealed class ShellEntry
	{
		public ShellEntry(string[] ids)
		{
			Ids = ids;
			Path = IdList.ToPath(ids);
		}

		public string[] Ids { get; }
		public string Path { get; }

		public bool IsVirtualFolder => IdList.IsDesktop(Ids) || IdList.IsComputer(Ids);

		public bool Exists => IsVirtualFolder || (Path != null && (Directory.Exists(Path) || File.Exists(Path)));

		public bool IsFolder => IsVirtualFolder || (Path != null && Directory.Exists(Path));

		public string Name
		{
			get
			{
				if (IdList.IsDesktop(Ids))
					return "Desktop";
				if (IdList.IsComputer(Ids))
					return "Computer";
				return Ids[Ids.Length - 1];
			}
		}

		public string ParsingName => IdList.IsDesktop(Ids) ? IdList.DesktopParsingName : Ids[Ids.Length - 1];

		public string AbsoluteParsingName
		{
			get
			{
				if (IdList.IsDesktop(Ids))
					return IdList.DesktopParsingName;
				if (Path != null)
					return Path;
				return IdList.ComputerId + (Ids.Length > 1 ? "\\" + string.Join("\\", Ids.Skip(1)) : string.Empty);
			}
		}

		public ShellEntry Child(string name) => new ShellEntry(Ids.Concat(new[] { name }).ToArray());

		public ShellEntry Parent => Ids.Length == 0 ? null : new ShellEntry(Ids.Take(Ids.Length - 1).ToArray());

		/// <summary>
		/// The attributes of an existing item; zero when it is missing.
		/// </summary>
		public SFGAO Attributes(SFGAO mask)
		{
			if (IsVirtualFolder)
				return SFGAO.SFGAO_FOLDER | SFGAO.SFGAO_FILESYSANCESTOR | SFGAO.SFGAO_HASSUBFOLDER |
					   SFGAO.SFGAO_STORAGEANCESTOR | SFGAO.SFGAO_BROWSABLE;

			if (Path == null)
				return 0;

			SFGAO result = SFGAO.SFGAO_FILESYSTEM | SFGAO.SFGAO_CANCOPY | SFGAO.SFGAO_CANMOVE | SFGAO.SFGAO_CANLINK;
			FileSystemInfo info;
			if (Directory.Exists(Path))
			{
				info = new DirectoryInfo(Path);
				result |= SFGAO.SFGAO_FOLDER | SFGAO.SFGAO_FILESYSANCESTOR | SFGAO.SFGAO_STORAGE |
						  SFGAO.SFGAO_STORAGEANCESTOR | SFGAO.SFGAO_BROWSABLE | SFGAO.SFGAO_DROPTARGET;
				if ((mask & SFGAO.SFGAO_HASSUBFOLDER) != 0 && HasSubfolder(Path))
					result |= SFGAO.SFGAO_HASSUBFOLDER;
			}
			else if (File.Exists(Path))
			{
				info = new FileInfo(Path);
				result |= SFGAO.SFGAO_STREAM;
			}
			else
			{
				return 0;
			}

			if (Ids.Length > 2)
				result |= SFGAO.SFGAO_CANRENAME | SFGAO.SFGAO_CANDELETE;
			if ((info.Attributes & FileAttributes.Hidden) != 0)
				result |= SFGAO.SFGAO_HIDDEN;
			if ((info.Attributes & FileAttributes.ReadOnly) != 0)
				result |= SFGAO.SFGAO_READONLY;

			return result;
		}

		private static bool HasSubfolder(string path)
		{
			try
			{
				return Directory.EnumerateDirectories(path).Any();
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Names of the children, folders first, hidden ones only when asked for.
		/// </summary>
		public List<string> ChildNames(bool folders, bool nonFolders, bool includeHidden)
		{
			var names = new List<string>();
			if (IdList.IsDesktop(Ids))
			{
				if (folders)
					names.Add(IdList.ComputerId);
				return names;
			}
			if (IdList.IsComputer(Ids))
			{
				if (folders)
					names.Add(IdList.RootDrive);
				return names;
			}
			if (Path == null || !Directory.Exists(Path))
				return names;

			var directory = new DirectoryInfo(Path);
			try
			{
				IEnumerable<FileSystemInfo> entries = Enumerable.Empty<FileSystemInfo>();
				if (folders)
					entries = entries.Concat(directory.EnumerateDirectories().OrderBy(d => d.Name, StringComparer.Ordinal));
				if (nonFolders)
					entries = entries.Concat(directory.EnumerateFiles().OrderBy(f => f.Name, StringComparer.Ordinal));

				foreach (FileSystemInfo entry in entries)
					if (includeHidden || (entry.Attributes & FileAttributes.Hidden) == 0)
						names.Add(entry.Name);
			}
			catch (Exception)
			{
				// Unreadable folders list nothing.
			}
			return names;
		}

		/// <summary>
		/// Parses a name given to this folder: a child name or relative path, or for the desktop
		/// and Computer folders an absolute path. Null when no such item exists.
		/// </summary>
		public string[] Parse(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			name = name.Replace('\\', '/');
			string[] relative;
			if (IdList.IsDesktop(Ids))
			{
				if (string.Equals(name, IdList.ComputerId, StringComparison.OrdinalIgnoreCase))
					relative = new[] { IdList.ComputerId };
				else if (name.StartsWith(IdList.RootDrive))
					relative = IdList.FromPath(name);
				else
					return null;
			}
			else if (IdList.IsComputer(Ids))
			{
				if (!name.StartsWith(IdList.RootDrive))
					return null;
				relative = IdList.FromPath(name).Skip(1).ToArray();
			}
			else
			{
				if (Path == null || name.StartsWith("/"))
					return null;
				relative = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			}

			var entry = new ShellEntry(Ids.Concat(relative).ToArray());
			return entry.Exists ? relative : null;
		}
	}

	/// <summary>
	/// Interface pointers handed out by the stand-in objects: the object stays alive through a
	/// GC handle until the pointer is released.
	/// </summary>
	internal static class InterfacePointers
	{
		public static IntPtr Get(object obj) => GCHandle.ToIntPtr(GCHandle.Alloc(obj));

		public static object Resolve(IntPtr pointer) => pointer == IntPtr.Zero ? null : GCHandle.FromIntPtr(pointer).Target;

		public static void Release(IntPtr pointer)
		{
			if (pointer != IntPtr.Zero)
				GCHandle.FromIntPtr(pointer).Free();
		}
	}

	internal sealed class StandInShellFolder : IShellFolder
	{
		private readonly ShellEntry m_entry;

		public StandInShellFolder(ShellEntry entry)
		{
			m_entry = entry;
		}

		/// <summary>
		/// pbc is ignored and pchEaten is left as it was, so only items that exist parse here; the
		/// shell can also parse names of missing items when the bind context asks for that.
		/// </summary>
		public int ParseDisplayName(IntPtr hwnd, IntPtr pbc, string pszDisplayName, uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes)
		{
			ppidl = IntPtr.Zero;
			string[] relative = m_entry.Parse(pszDisplayName);
			if (relative == null)
				return HRESULT.E_FILENOTFOUND;

			ppidl = IdList.Write(relative);
			var entry = new ShellEntry(m_entry.Ids.Concat(relative).ToArray());
			pdwAttributes = (uint)(entry.Attributes((SFGAO)pdwAttributes) & (SFGAO)pdwAttributes);
			return HRESULT.S_OK;
		}

		public int EnumObjects(IntPtr hwnd, int grfFlags, out IEnumIDList ppenumIDList)
		{
			var flags = (SHCONTF)grfFlags;
			ppenumIDList = new StandInEnumIDList(m_entry.ChildNames(
				(flags & SHCONTF.SHCONTF_FOLDERS) != 0,
				(flags & SHCONTF.SHCONTF_NONFOLDERS) != 0,
				(flags & SHCONTF.SHCONTF_INCLUDEHIDDEN) != 0), 0);
			return HRESULT.S_OK;
		}

		public int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			var entry = new ShellEntry(m_entry.Ids.Concat(IdList.Read(pidl)).ToArray());
			if (riid == typeof(IShellFolder).GUID)
			{
				if (!entry.IsFolder)
					return HRESULT.E_FAIL;
				ppv = InterfacePointers.Get(new StandInShellFolder(entry));
				return HRESULT.S_OK;
			}
			if (riid == typeof(IShellItem).GUID)
			{
				ppv = InterfacePointers.Get(new StandInShellItem(entry));
				return HRESULT.S_OK;
			}
			return HRESULT.E_NOINTERFACE;
		}

		/// <summary>
		/// No storage binding here; the shell binds file items to interfaces such as IStream.
		/// </summary>
		public int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			return HRESULT.E_NOTIMPL;
		}

		/// <summary>
		/// The column in lParam is ignored, and ids compare ordinally as joined strings, where the
		/// shell orders by the column asked for under its own display rules.
		/// </summary>
		public int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2)
		{
			int order = string.CompareOrdinal(string.Join("/", IdList.Read(pidl1)), string.Join("/", IdList.Read(pidl2)));
			return Math.Sign(order) & 0xFFFF;
		}

		public int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			return HRESULT.E_NOTIMPL;
		}

		public int GetAttributesOf(uint cidl, IntPtr[] apidl, ref SFGAO rgfInOut)
		{
			SFGAO result = rgfInOut;
			for (int i = 0; i < cidl; i++)
			{
				var entry = new ShellEntry(m_entry.Ids.Concat(IdList.Read(apidl[i])).ToArray());
				if (!entry.Exists)
					return HRESULT.E_FILENOTFOUND;
				result &= entry.Attributes(rgfInOut);
			}
			rgfInOut = result;
			return HRESULT.S_OK;
		}

		public uint GetUIObjectOf(IntPtr hwndOwner, int cidl, IntPtr[] apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv)
		{
			// No icons here.
			ppv = IntPtr.Zero;
			return unchecked((uint)HRESULT.E_NOTIMPL);
		}

		public int GetDisplayNameOf(IntPtr pidl, SHGDN uFlags, out ShlwApiDll.STRRET pName)
		{
			var entry = new ShellEntry(m_entry.Ids.Concat(IdList.Read(pidl)).ToArray());
			string name;
			if ((uFlags & SHGDN.SHGDN_INFOLDER) != 0)
				name = (uFlags & SHGDN.SHGDN_FORPARSING) != 0 ? entry.ParsingName : entry.Name;
			else
				name = (uFlags & SHGDN.SHGDN_FORPARSING) != 0 ? entry.AbsoluteParsingName : entry.Name;

			pName = new ShlwApiDll.STRRET { uType = ShlwApiDll.STRRET_WSTR, pOleStr = Marshal.StringToCoTaskMemUni(name) };
			return HRESULT.S_OK;
		}

		/// <summary>
		/// Nothing is renamed here; the shell renames the item and returns its new id list in
		/// ppidlOut.
		/// </summary>
		public int SetNameOf(IntPtr hwnd, IntPtr pidl, string pszName, SHGDN uFlags, out IntPtr ppidlOut)
		{
			ppidlOut = IntPtr.Zero;
			return HRESULT.E_NOTIMPL;
		}
	}

	internal sealed class StandInShellItem : IShellItem
	{
		// BHID_SFObject
		private static readonly Guid s_folderHandler = new Guid("3981E224-F559-11D3-8E3A-00C04F6837D5");

		public StandInShellItem(ShellEntry entry)
		{
			Entry = entry;
		}

		public ShellEntry Entry { get; }

		/// <summary>
		/// Only BHID_SFObject with IShellFolder binds here, and everything else gives
		/// E_NOINTERFACE; the shell also binds items to handlers such as streams and enumerators.
		/// </summary>
		public int BindToHandler(IntPtr pbc, Guid bhid, Guid riid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			if (bhid != s_folderHandler || riid != typeof(IShellFolder).GUID)
				return HRESULT.E_NOINTERFACE;
			if (!Entry.IsFolder)
				return HRESULT.E_FAIL;

			ppv = InterfacePointers.Get(new StandInShellFolder(Entry));
			return HRESULT.S_OK;
		}

		public int GetParent(out IShellItem ppsi)
		{
			ShellEntry parent = Entry.Parent;
			ppsi = parent == null ? null : new StandInShellItem(parent);
			return parent == null ? HRESULT.E_FAIL : HRESULT.S_OK;
		}

		public int GetDisplayName(SIGDN sigdnName, out IntPtr ppszName)
		{
			ppszName = IntPtr.Zero;
			string name;
			switch (sigdnName)
			{
				case SIGDN.PARENTRELATIVEPARSING:
				case SIGDN.PARENTRELATIVEEDITING:
					name = Entry.ParsingName;
					break;
				case SIGDN.DESKTOPABSOLUTEPARSING:
				case SIGDN.DESKTOPABSOLUTEEDITING:
					name = Entry.AbsoluteParsingName;
					break;
				case SIGDN.FILESYSPATH:
					name = Entry.Path;
					break;
				default:
					name = Entry.Name;
					break;
			}

			if (name == null)
				return HRESULT.E_FAIL;

			ppszName = Marshal.StringToCoTaskMemUni(name);
			return HRESULT.S_OK;
		}

		public int GetAttributes(uint sfgaoMask, out uint psfgaoAttribs)
		{
			psfgaoAttribs = 0;
			if (!Entry.Exists)
				return HRESULT.E_FILENOTFOUND;

			psfgaoAttribs = (uint)(Entry.Attributes((SFGAO)sfgaoMask) & (SFGAO)sfgaoMask);
			return psfgaoAttribs == sfgaoMask ? HRESULT.S_OK : HRESULT.S_FALSE;
		}

		/// <summary>
		/// hint is ignored, and a shell item that was not created here always orders after this
		/// one; the shell compares by the fields that the hint names.
		/// </summary>
		public int Compare(IShellItem psi, uint hint, out int piOrder)
		{
			var other = psi as StandInShellItem;
			piOrder = other == null ? 1 : string.CompareOrdinal(string.Join("/", Entry.Ids), string.Join("/", other.Entry.Ids));
			return piOrder == 0 ? HRESULT.S_OK : HRESULT.S_FALSE;
		}
	}

	internal sealed class StandInEnumIDList : IEnumIDList
	{
		private readonly List<string> m_names;
		private int m_position;

		public StandInEnumIDList(List<string> names, int position)
		{
			m_names = names;
			m_position = position;
		}

		/// <summary>
		/// At most one id comes back per call, whatever celt asks, and S_OK comes back even when
		/// celt is more than one; the shell fills up to celt entries and gives S_FALSE when it
		/// returns fewer. Callers must loop until S_FALSE.
		/// </summary>
		public int Next(int celt, ref IntPtr rgelt, out int pceltFetched)
		{
			pceltFetched = 0;
			if (celt < 1 || m_position >= m_names.Count)
				return HRESULT.S_FALSE;

			rgelt = IdList.Write(new[] { m_names[m_position++] });
			pceltFetched = 1;
			return HRESULT.S_OK;
		}

		public int Skip(int celt)
		{
			m_position = Math.Min(m_names.Count, m_position + celt);
			return m_position < m_names.Count ? HRESULT.S_OK : HRESULT.S_FALSE;
		}

		public int Reset()
		{
			m_position = 0;
			return HRESULT.S_OK;
		}

		public int Clone(ref IEnumIDList ppenum)
		{
			ppenum = new StandInEnumIDList(m_names, m_position);
			return HRESULT.S_OK;
		}
	}
}
