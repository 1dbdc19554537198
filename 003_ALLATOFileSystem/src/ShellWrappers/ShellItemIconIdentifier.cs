/*
 * Immutable description of where an icon comes from: system image list indexes and handles, a file
 * path with an icon index, or the dummy placeholder. GetStringId builds the key
 * ShellFileSystemIconCache stores icons under, while Equals and GetHashCode compare every field,
 * handles included.
 */
using System;
using System.Text;

namespace ALLATO.FileSystem.ShellWrappers
{
	internal class ShellItemIconIdentifier
	{
		/// <summary>
		/// The numeric value of each member is the first part of the string id.
		/// </summary>
		public enum IconType : uint
		{
			/// <summary>
			/// Uses index and HICONs.
			/// </summary>
			System = 0x00,
			/// <summary>
			/// Uses paths.
			/// </summary>
			Custom = 0x02,
			/// <summary>
			/// Direct bmps.
			/// </summary>
			Dummy = 0x04
		}

		private readonly string m_path;
		private readonly int m_indexSmall;
		private readonly int m_indexBig;
		private readonly IntPtr m_listHwndSmall;
		private readonly IntPtr m_listHwndBig;
		private readonly IconType m_type;

		#region Public members

		public string Path
		{
			get { return m_path; }
		}

		public int IndexSmall
		{
			get { return m_indexSmall; }
		}

		public int IndexBig
		{
			get { return m_indexBig; }
		}

		public IntPtr ListHwndSmall
		{
			get { return m_listHwndSmall; }
		}

		public IntPtr ListHwndBig
		{
			get { return m_listHwndBig; }
		}

		public IconType Type
		{
			get { return m_type; }
		}
		/// <summary>
		/// Dummy identifier with empty path and indexes -1; the cache answers it with its shared
		/// placeholder bitmap.
		/// </summary>
		public static readonly ShellItemIconIdentifier DummyIconIdentifier = new ShellItemIconIdentifier(string.Empty, -1, -1, IntPtr.Zero, IntPtr.Zero, IconType.Dummy);

		#endregion

		#region Constructors

		/// <summary>
		/// Builds a System identifier with an empty path.
		/// </summary>
		public ShellItemIconIdentifier(int sysIndexSmall, int sysIndexBig, IntPtr hwndListSmall, IntPtr hwndListBig)
			: this(string.Empty, sysIndexSmall, sysIndexBig, hwndListSmall, hwndListBig, IconType.System) { }
		/// <summary>
		/// Builds a Custom identifier using the same index for both sizes.
		/// </summary>
		public ShellItemIconIdentifier(string path, int index)
			: this(path, index, index, IntPtr.Zero, IntPtr.Zero, IconType.Custom) { }

		private ShellItemIconIdentifier(string path, int indexSmall, int indexBig, IntPtr listHwndSmall, IntPtr listHwndBig,
										IconType type)
		{
			// The path is upper-cased so ids and equality ignore its letter case.
			m_path = path?.ToUpperInvariant();
			m_indexSmall = indexSmall;
			m_indexBig = indexBig;
			m_listHwndBig = listHwndBig;
			m_listHwndSmall = listHwndSmall;
			m_type = type;
		}

		#endregion

		/// <summary>
		/// Format is type number, underscore, type part, underscore, small index, underscore, big
		/// index; handles are left out, so System identifiers differing only in handles share a
		/// key. Example: Custom path C:\X.DLL, index 2 gives 2_C:\X.DLL_2_2; System with indexes 3
		/// and 5 gives 0__3_5.
		/// </summary>
		public string GetStringId()
		{
			var iconID = new StringBuilder();
			iconID.Append(((uint)Type).ToString());
			iconID.Append('_');

			if (Type == IconType.Custom)
			{
				if (string.IsNullOrWhiteSpace(Path))
				{
					FileSystemLog.LogLineAndDebugFail("WARNING : Unable to create IconID - invalid identifier given");
					return string.Empty;
				}
				iconID.Append(Path);
			}
			else if (Type == IconType.Dummy)
			{
				iconID.Append("BB90B7E4-138C-4482-9B1F-4D4F11E6CE0A");
			}
			else if (Type != IconType.System)
			{
				FileSystemLog.LogLineAndDebugFail("WARNING : Unable to create IconID - invalid identifier type {0}", Type);
				return null;
			}

			iconID.Append('_');
			iconID.Append(IndexSmall);
			iconID.Append('_');
			iconID.Append(IndexBig);

			return iconID.ToString();
		}

		#region Default equality and comparisons

		/// <summary>
		/// Compares all six fields, unlike GetStringId, which ignores the handles.
		/// </summary>
		private bool Equals(ShellItemIconIdentifier other)
		{
			return m_indexSmall == other.m_indexSmall && m_indexBig == other.m_indexBig &&
				   Equals(m_listHwndSmall, other.m_listHwndSmall) && Equals(m_listHwndBig, other.m_listHwndBig) &&
				   Equals(m_type, other.m_type) && string.Equals(m_path, other.m_path);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			if (obj.GetType() != GetType())
				return false;

			return Equals((ShellItemIconIdentifier)obj);
		}

		/// <summary>
		/// Combines the same fields as Equals with multiply-by-397 and xor; unchecked lets overflow
		/// wrap instead of throwing.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = m_indexSmall;
				hashCode = (hashCode * 397) ^ m_indexBig;
				hashCode = (hashCode * 397) ^ m_listHwndSmall.GetHashCode();
				hashCode = (hashCode * 397) ^ m_listHwndBig.GetHashCode();
				hashCode = (hashCode * 397) ^ m_type.GetHashCode();
				hashCode = (hashCode * 397) ^ (m_path != null ? m_path.GetHashCode() : 0);
				return hashCode;
			}
		}

		#endregion
	}
}
