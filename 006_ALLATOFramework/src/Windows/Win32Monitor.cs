using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ALLATO.Framework.Windows
{
	/// <summary>Win32 monitor declarations (user32 monitor functions, shcore GetDpiForMonitor).</summary>
	public static class Win32Monitor
	{
		public const uint MONITOR_DEFAULTTONEAREST = 0x00000002;

		public enum DpiType
		{
			Effective = 0,
			Angular = 1,
			Raw = 2,
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct POINT
		{
			public int X;
			public int Y;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct MONITORINFO
		{
			public int cbSize;
			public RECT rcMonitor;
			public RECT rcWork;
			public uint dwFlags;
		}

		public delegate bool MonitorEnumProc(IntPtr argMonitor, IntPtr argDeviceContext, ref RECT argMonitorRect, IntPtr argData);

		[DllImport("user32.dll")]
		public static extern bool EnumDisplayMonitors(IntPtr argDeviceContext, IntPtr argClip, MonitorEnumProc argCallback, IntPtr argData);

		[DllImport("user32.dll")]
		public static extern IntPtr MonitorFromWindow(IntPtr argWindow, uint argFlags);

		[DllImport("user32.dll")]
		public static extern IntPtr MonitorFromRect(ref RECT argRect, uint argFlags);

		[DllImport("shcore.dll")]
		public static extern int GetDpiForMonitor(IntPtr argMonitor, DpiType argDpiType, out uint argDpiX, out uint argDpiY);

		[DllImport("user32.dll")]
		private static extern IntPtr MonitorFromPoint(POINT argPoint, uint argFlags);

		[DllImport("user32.dll")]
		private static extern bool GetMonitorInfo(IntPtr argMonitor, ref MONITORINFO argMonitorInfo);

		/// <summary>Pixel size of the monitor nearest to the screen point; empty when it cannot be read.</summary>
		public static Size GetMonitorResolution(int argX, int argY)
		{
			var monitor = MonitorFromPoint(new POINT { X = argX, Y = argY }, MONITOR_DEFAULTTONEAREST);
			var info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
			if (monitor == IntPtr.Zero || !GetMonitorInfo(monitor, ref info))
			{
				return Size.Empty;
			}

			return new Size(info.rcMonitor.Right - info.rcMonitor.Left, info.rcMonitor.Bottom - info.rcMonitor.Top);
		}
	}

	/// <summary>Bounds of one monitor in virtual-screen pixels.</summary>
	public readonly struct ScreenSize
	{
		public ScreenSize(int argLeft, int argTop, int argRight, int argBottom)
		{
			Left = argLeft;
			Top = argTop;
			Right = argRight;
			Bottom = argBottom;
		}

		public int Left { get; }
		public int Top { get; }
		public int Right { get; }
		public int Bottom { get; }
	}
}
