using System;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;

namespace ALLATO.FileSystem.ShellWrappers.Internals
{
	/// <summary>
	/// Wrapper around the Com interface IExtractIcon.
	/// The IExtractIcon interface retrieves the path and index of an icon that is
	/// associated with an object or a UI element such as a toolbar button.
	/// https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/nn-shobjidl_core-iextracticona
	/// </summary>
	internal class ExtractIconHandle : ALLATO.Framework.Disposable
	{
		#region properties..
		private Internals.COMInterfaces.IExtractIcon ExtractIcon { get; set; }
		#endregion


		#region constructor..
		internal ExtractIconHandle(Internals.COMInterfaces.IExtractIcon extractIcon)
		{
			this.ExtractIcon = extractIcon;
		}
		#endregion


		#region public methods..
		// Gets the location (file and index) of the icon to be displayed for a Shell object.
		internal bool GetIconLocation(uint uFlags, out string iconFile, out int iconIndex,
			out Internals.COMInterfaces.IExtractIconOutputFlags outputFlags)
		{
			iconFile = string.Empty;
			iconIndex = -1;
			outputFlags = Internals.COMInterfaces.IExtractIconOutputFlags.GIL_NONE;

			if (this.ExtractIcon == null)
				return false;

			Internals.COMInterfaces.IExtractIconOutputFlags outFlags;
			int iconIndexIno = -1;
			// One extra character beyond the MAX_PATH length passed to the call leaves room for
			// the terminator.
			StringBuilder builder = new StringBuilder(MAX_PATH + 1);
			if (this.ExtractIcon.GetIconLocation(
					uFlags, builder, MAX_PATH, ref iconIndexIno, out outFlags) == 0)
			{
				iconFile = builder.ToString();
				iconIndex = iconIndexIno;
				outputFlags = outFlags;
				return true;
			}

			return false;
		}


		// Extracts the icon image from a file.
		internal bool Extract(string file, uint iconIndex, out Icon smallIcon, out Icon largeIcon)
		{
			smallIcon = null;
			largeIcon = null;

			if (this.ExtractIcon == null)
				return false;

			IntPtr iconSmall = IntPtr.Zero;
			IntPtr iconLarge = IntPtr.Zero;
			// High word: small icon size, low word: large icon size.
			uint iconSize = (16u << 16) | 32u;

			// The large handle comes before the small one in this call's parameter order.
			if (this.ExtractIcon.Extract(file, iconIndex, ref iconLarge, ref iconSmall, iconSize) == 0)
			{
				if (iconSmall != IntPtr.Zero)
				{
					using (Icon icon = Icon.FromHandle(iconSmall))
						smallIcon = (Icon)icon.Clone();
					DestroyIcon(iconSmall);
				}
				if (iconLarge != IntPtr.Zero)
				{
					using (Icon icon = Icon.FromHandle(iconLarge))
						largeIcon = (Icon)icon.Clone();
					DestroyIcon(iconLarge);
				}
				return true;
			}

			// Failed
			return false;
		}
		#endregion


		#region FIXED..
		private const int MAX_PATH = 260;

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DestroyIcon(IntPtr hIcon);
		#endregion


		#region Dispose..
		protected override void ReleaseUnmanagedResources()
		{
			if (this.ExtractIcon != null)
			{
				Internals.COMInterfaces.IExtractIcon it = this.ExtractIcon;
				this.ExtractIcon = null;

				Marshal.ReleaseComObject(it);
			}

			base.ReleaseUnmanagedResources();
		}
		#endregion
	}
}
