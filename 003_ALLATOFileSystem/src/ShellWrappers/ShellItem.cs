/*
 * Base wrapper around a shell Pidl that works out an item's display name, parsing name, parsing
 * path and file-system path once in its constructor and keeps them read-only. A root Pidl gets its
 * names from a shell item created from it; every other Pidl gets them from its parent folder.
 * Equality and hashing follow the Pidl, and helpers classify SFGAO attributes, find parents and
 * build the icon identifiers that ShellFileSystem.GetIcon consumes. Dispose releases the Pidl.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using ALLATO.FileSystem.Core;
using ALLATO.FileSystem.ShellWrappers.Internals;
using ALLATO.FileSystem.ShellWrappers.NativeMethods;
using COMInterfaces = ALLATO.FileSystem.ShellWrappers.Internals.COMInterfaces;
using ALLATO.Framework;

namespace ALLATO.FileSystem.ShellWrappers
{
	internal abstract class ShellItem : IDisposable
	{
		#region Public Members

		/// <summary>
		/// Null only when there is no Pidl; an item whose names were never filled returns an empty
		/// string. ParsingName, ParsingPath and DisplayName follow the same pattern.
		/// </summary>
		public string FileSystemPath
		{
			get { return Pidl == null ? null : (string)m_fileSystemPath ?? string.Empty; }
		}

		public string ParsingName
		{
			get	{ return Pidl == null ? null : m_parsingName ?? string.Empty; }
		}

		public string ParsingPath
		{
			get { return Pidl == null ? null : (string)m_parsingPath ?? string.Empty; }
		}

		public string DisplayName
		{
			get { return Pidl == null ? null : m_displayName ?? string.Empty; }
		}

		public bool IsRoot
		{
			get { return m_isRoot; }
		}

		public bool IsSimple
		{
			get { return Pidl != null && Pidl.IsSimple; }
		}

		internal Pidl Pidl
		{
			get { return m_pidl; }
		}

		internal bool IsValid
		{
			get { return Pidl != null && !Pidl.IsInvalid && !Pidl.IsClosed; }
		}

		#endregion

		#region Private members

		private readonly string m_displayName;
		private readonly DirectoryCompressingString m_fileSystemPath;
		private readonly bool m_isRoot;
		private readonly string m_parsingName;
		private readonly DirectoryCompressingString m_parsingPath;
		private readonly Pidl m_pidl;

		#endregion

		#region Constructor / Destructor

		/// <summary>
		/// Root status is decided first because it picks how names are read; an invalid Pidl
		/// returns early, leaving every name null.
		/// </summary>
		internal ShellItem(Pidl pidl)
		{
			m_pidl = pidl;
			CheckIsRoot(pidl, out m_isRoot);
			if (!IsValid)
				return;

			string parsing = null;
			string fileSystem;

			// Virtual items without a file system path get an empty string here.
			if (!Shell32Dll.SHGetPathFromIDList(Pidl, out fileSystem))
				fileSystem = string.Empty;

			// A root has no parent to bind to, so its names come from a shell item built on the
			// Pidl itself.
			if (IsRoot)
			{
				using (var item = Shell32Dll.SHCreateShellItemPub(Pidl))
				{
					if (item == null)
					{
						FileSystemLog.LogLineAndDebugFail("Failed to retrieve root item names.");
					}
					else
					{
						item.GetDisplayName(COMInterfaces.SIGDN.PARENTRELATIVEFORADDRESSBAR, out m_displayName);
						item.GetDisplayName(COMInterfaces.SIGDN.PARENTRELATIVEPARSING, out m_parsingName);
						item.GetDisplayName(COMInterfaces.SIGDN.DESKTOPABSOLUTEPARSING, out parsing);
					}
				}
			}
			else
			{
				Pidl childPidl;
				using (var parent = Shell32Dll.SHBindToParentPub(Pidl, out childPidl))
				{
					// ReSharper disable once RedundantBoolCompare
					if (parent != null)
					{
						if (childPidl != null)
						{
							// Asks the parent for three names of the last ID: relative display
							// text, relative parsing name and full parsing path.
							parent.GetDisplayNameOf(childPidl, SHGDN.SHGDN_INFOLDER | SHGDN.SHGDN_FORADDRESSBAR, out m_displayName);
							parent.GetDisplayNameOf(childPidl, SHGDN.SHGDN_INFOLDER | SHGDN.SHGDN_FORPARSING, out m_parsingName);
							parent.GetDisplayNameOf(childPidl, SHGDN.SHGDN_FORPARSING, out parsing);
						}
					}
				}
			}

			m_fileSystemPath = (DirectoryCompressingString)fileSystem;
			// When both paths match, one object is assigned to both fields instead of converting
			// the string a second time.
			if (parsing == fileSystem)
				m_parsingPath = m_fileSystemPath;
			else
				m_parsingPath = (DirectoryCompressingString)parsing;

			if (m_parsingName == m_displayName)
				m_parsingName = m_displayName;
		}

		/// <summary>
		/// Calls to this method exist only in DEBUG builds, as the Conditional attribute removes
		/// them elsewhere.
		/// </summary>
		[Conditional("DEBUG")]
		private static void DebugTestForAttribute(Pidl pidl, SFGAO attributes, bool expectedResult, string assertionMessage)
		{
			if (pidl != null)
			{
				using (var parent = Shell32Dll.SHCreateShellItemPub(pidl))
				{
					if (parent != null)
					{
						SFGAO temp;
						parent.GetAttributes(attributes | SFGAO.SFGAO_VALIDATE, out temp);
					}
				}
			}
		}

		/// <summary>
		/// The Pidl is cloned while the cached names are shared, since Dispose releases the Pidl
		/// this item holds.
		/// </summary>
		protected ShellItem(ShellItem other)
		{
			m_pidl = other.Pidl.Clone();
			m_isRoot = other.m_isRoot;
			m_fileSystemPath = other.m_fileSystemPath;
			m_parsingPath = other.m_parsingPath;
			m_parsingName = other.m_parsingName;
			m_displayName = other.m_displayName;
		}

		#endregion

		#region Public API

		/// <summary>
		/// Releases the Pidl; afterwards IsValid checks Pidl.IsClosed.
		/// </summary>
		public void Dispose()
		{
			if (Pidl == null)
				return;

			Pidl.Dispose();
		}

		#region File system operations

		protected static SFGAO FileAttributesCondition { get { return SFGAO.SFGAO_FILESYSANCESTOR | SFGAO.SFGAO_FILESYSTEM; } }
		protected static SFGAO DirectoryAttirbutesCondition { get { return SFGAO.SFGAO_FILESYSANCESTOR | SFGAO.SFGAO_FOLDER; } }

		/// <summary>
		/// A file has SFGAO_FILESYSTEM but not SFGAO_FILESYSANCESTOR, so a file-system folder
		/// carrying both flags is not a file.
		/// </summary>
		protected static bool IsFile(SFGAO attributes)
		{
			return (attributes & SFGAO.SFGAO_FILESYSTEM) != 0 && (attributes & SFGAO.SFGAO_FILESYSANCESTOR) == 0;
		}

		/// <summary>
		/// Example: SFGAO_FOLDER | SFGAO_FILESYSANCESTOR is a directory; SFGAO_FOLDER alone is not.
		/// </summary>
		protected static bool IsDirectory(SFGAO attributes)
		{
			return (attributes & SFGAO.SFGAO_FOLDER) != 0 && (attributes & SFGAO.SFGAO_FILESYSANCESTOR) != 0;
		}

		/// <summary>
		/// Null, invalid, simple or non-Valid Pidls are never root; otherwise the item is root when
		/// removing its last ID yields null.
		/// </summary>
		private static void CheckIsRoot(Pidl pidl, out bool isRoot)
		{
			isRoot = false;
			if (pidl == null || pidl.IsInvalid || pidl.IsSimple || pidl.Type != Pidl.PidlType.Valid)
				return;

			using (Pidl temp = Shell32Dll.ILRemoveLastIDPub(pidl))
			{
				// ReSharper disable once RedundantBoolCompare
				isRoot = temp == null;
			}
		}

		#endregion

		/// <summary>
		/// presentAttributes stays zero and the result is false when the Pidl is invalid or no
		/// shell item can be created.
		/// </summary>
		internal virtual bool GetAttributes(SFGAO attributesMask, out SFGAO presentAttributes)
		{
			presentAttributes = (SFGAO)0;
			if (!IsValid)
				return false;

			using (var item = Shell32Dll.SHCreateShellItemPub(Pidl))
			{
				// ReSharper disable once RedundantBoolCompare
				if (item == null)
					return false;

				return item.GetAttributes(attributesMask, out presentAttributes);
			}
		}

		/// <summary>
		/// Returns true for any valid item even when removing the last ID yields null, in which
		/// case parent stays null.
		/// </summary>
		public bool GetParent(out ShellDirectory parent)
		{
			parent = null;
			if (!IsValid)
				return false;

			Pidl pidl = Shell32Dll.ILRemoveLastIDPub(Pidl);
			if (pidl != null)
				parent = new ShellDirectory(pidl);

			return true;
		}

		/// <summary>
		/// The shell helper compares the Pidls; immediate limits the match to a direct child.
		/// </summary>
		public bool IsParentTo(ShellItem other, bool immediate)
		{
			if (other == null)
				return false;

			return Shell32Dll.ILIsParentPub(Pidl, other.Pidl, immediate);
		}

		public static bool IsPointingSameFileSystemItem(ShellItem item1, ShellItem item2)
		{
			if (item1 == item2)
				return true;
			if (item1 == null || item2 == null)
				return false;

			return Pidl.IsPointingSameFileSystemItem(item1.Pidl, item2.Pidl);
		}

		// ReSharper disable once InconsistentNaming
		public static bool IsIdentical(ShellItem item1, ShellItem item2)
		{
			// Requires Pidl equality and also the same IsSimple value, so a simple and a full Pidl
			// comparing equal are not identical.
			return item1 == item2 && item1 != null && item1.IsSimple == item2.IsSimple;
		}

		/// <summary>
		/// Two items are equal when their Pidls compare equal, matching GetHashCode, which also
		/// hashes the Pidl.
		/// </summary>
		public static bool operator==(ShellItem item1, ShellItem item2)
		{
			if (ReferenceEquals(item1, item2))
				return true;
			if (ReferenceEquals(item1, null) || ReferenceEquals(item2, null))
				return false;

			return item1.Pidl == item2.Pidl;
		}

		public static bool operator!=(ShellItem item1, ShellItem item2)
		{
			return !(item1 == item2);
		}

		public override bool Equals(object obj)
		{
			var item = obj as ShellItem;
			if (item == null)
				return false;

			return item == this;
		}

		public override int GetHashCode()
		{
			if (Pidl != null)
				return Pidl.GetHashCode();

			return 0;
		}

		#region Icon handling

		/// <summary>
		/// A non-zero small image list handle gives a System identifier with pSysIndex as the small
		/// index, pIP as the big index, hListSmall as the small list and hResourceInstance as the
		/// big list; otherwise a non-blank path gives a Custom identifier with pSysIndex.
		/// </summary>
		public virtual ShellItemIconIdentifier GetIconIdentifier()
		{
			if (!IsValid)
				return null;

			string systemPath;
			int pIP, pSysIndex;
			IntPtr hResourceInstance;
			IntPtr hListSmall;

			if (Shell32Dll.GetIconData(Pidl, out systemPath, out pIP, out pSysIndex, out hResourceInstance, out hListSmall))
			{
				if (hListSmall != IntPtr.Zero)
				{
					return new ShellItemIconIdentifier(pSysIndex, pIP, hListSmall, hResourceInstance);
				}
				else if (!string.IsNullOrWhiteSpace(systemPath))
				{
					return new ShellItemIconIdentifier(systemPath, pSysIndex);
				}

				FileSystemLog.LogLine("WARNING: Unable to retrieve icon identifier");
			}

			return null;
		}

		#endregion

		#endregion
	}
}
