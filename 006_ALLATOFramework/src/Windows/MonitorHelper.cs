/*
 * Finds which monitor a WPF element is on, lists monitor bounds, and locates the ICC color profile
 * file for a screen. MonitorProfilePath passes a screen's device name to EnumDisplayDevices to get
 * the monitor key. It then asks the color system for that monitor's default profile in the
 * per-user or system scope and joins the name with the system color directory. When that yields
 * nothing, it falls back to the standard sRGB profile. The color directory and the primary
 * screen's profile are each computed once per process through Lazy values, and
 * GetProfileFromGraphics instead reads the profile bound to a Graphics device context.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using GARTARO.ResharperAnnotations;

// ReSharper disable BuiltInTypeReferenceStyle

namespace ALLATO.Framework.Windows
{
	// https://stackoverflow.com/a/61233501
	public static class MonitorHelper
	{
		// https://learn.microsoft.com/en-us/windows/win32/api/wingdi/nf-wingdi-enumdisplaydevicesw
		const uint c_eddGetDeviceInterfaceName = 0x00000001;

		/// <summary>
		/// Device class passed to WcsGetUsePerUserProfiles; only CLASS_MONITOR is used.
		/// </summary>
		enum DeviceClassFlags : uint
		{
			CLASS_MONITOR = 0x6D6E7472,
			CLASS_PRINTER = 0x70727472,
			CLASS_SCANNER = 0x73636E72
		}

		[Flags]
		public enum DisplayDeviceStateFlags : Int32
		{
			AttachedToDesktop = 0x00000001,
			MultiDriver = 0x00000002,
			PrimaryDevice = 0x00000004,
			MirroringDriver = 0x00000008,
			VGACompatible = 0x00000010,
			Removable = 0x00000020,
			ModesPruned = 0x08000000,
			Remote = 0x04000000,
			Disconnect = 0x02000000
		}

		/// <summary>
		/// Must match the native display-device layout field for field, including the fixed
		/// character counts. Unicode marshalling matches the Unicode import of EnumDisplayDevices.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct DISPLAY_DEVICE
		{
			[MarshalAs(UnmanagedType.U4)]
			public Int32 cb;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public String DeviceName;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public String DeviceString;

			[MarshalAs(UnmanagedType.U4)]
			public DisplayDeviceStateFlags StateFlags;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public String DeviceID;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public String DeviceKey;

		}

		/// <summary>
		/// Reads the profile path attached to a device context into the buffer; dwSize is passed in
		/// and may be updated on return.
		/// </summary>
		[DllImport("gdi32.dll")]
		static extern Int32 GetICMProfile(IntPtr hDC, ref Int32 dwSize, StringBuilder buffer);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		static extern bool EnumDisplayDevices(String lpDevice, UInt32 iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, UInt32 dwFlags);

		// https://learn.microsoft.com/en-us/windows/win32/api/mscms/nf-mscms-wcsgetdefaultcolorprofile
		// https://stackoverflow.com/questions/45741664/is-there-an-online-editable-documentation-for-dot-net-core-we-can-contribute-in
		// https://learn.microsoft.com/en-us/dotnet/api/system.drawing.imaging.colorprofiletype?view=dotnet-plat-ext-5.0
		// https://learn.microsoft.com/en-us/dotnet/api/system.drawing.imaging.colorprofilesubtype?view=dotnet-plat-ext-5.0

		[DllImport("mscms", EntryPoint = "GetColorDirectory")]
		static extern int GetColorDirectory(string argMachineName, StringBuilder argBuffer, ref int argDwSize);

		// https://learn.microsoft.com/en-us/windows/win32/api/icm/ne-icm-colorprofiletype
		const int c_cptIcc = 0;

		// https://learn.microsoft.com/en-us/windows/win32/api/icm/ne-icm-colorprofilesubtype
		const int c_cpstPerceptual = 0;

		/// <summary>
		/// Scope argument for the WCS calls, chosen in GetUserColorProfileForDevice from the
		/// monitor's per-user setting.
		/// </summary>
		const int c_wcsProfileManagementScopeSystemWide = 0;
		const int c_wcsProfileManagementScopeCurrentUser = 1;

		[DllImport("Mscms.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern bool WcsGetDefaultColorProfile(
			int profileManagementScope,
			String pDeviceName,
			int cptColorProfileType,
			int cpstColorProfileSubType,
			int dwProfileID,
			int cbProfileName,
			[Out, In, MarshalAs(UnmanagedType.LPTStr)] StringBuilder pProfileName
		);

		[DllImport("Mscms.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern bool WcsGetDefaultColorProfileSize(
			int profileManagementScope,
			String pDeviceName,
			int cptColorProfileType,
			int cpstColorProfileSubType,
			int dwProfileID,
			out int cbProfileName
		);

		enum ColorSpace : uint
		{
			SPACE_sRGB = 0x73524742
		}

		[DllImport("Mscms.dll", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false)]
		static extern Int32 GetStandardColorSpaceProfile(
			IntPtr pMachineName,
			ColorSpace dwProfileID,
			StringBuilder pProfileName,
			out Int32 pdwSize
		);

		[DllImport("Mscms.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern uint WcsGetUsePerUserProfiles(
			String deviceName,
			DeviceClassFlags deviceClass,
			out uint usePerUserProfiles
		);

		// https://stackoverflow.com/a/61233501
		[NotNull]
		public static Screen GetScreen([CanBeNull]this FrameworkElement argWpfControl)
		{
			// A null element falls back to the primary screen, so the result is never null here.
			if (argWpfControl == null)
			{
				return Screen.PrimaryScreen;
			}

			// When called off the element's dispatcher thread, the method re-enters itself on that
			// thread. A failed invoke is logged and the primary screen is returned.
			if (!argWpfControl.CheckAccess())
			{
				try
				{
					return argWpfControl.Dispatcher.Invoke(() => argWpfControl.GetScreen());
				}
				catch (Exception ex)
				{
					Log.LogException(Log.TraceLevel.Unmaskable, Log.TraceTag.Viewer, ex, "Get screen failed invoke");
					return Screen.PrimaryScreen;
				}
			}

			// Note that HwndSource will not be created unless
			// the handle actually exists (e.g. if the control
			// has been displayed before).
			var lSource = PresentationSource.FromVisual(argWpfControl);
			// An element without a presentation source cannot be mapped to screen coordinates, so
			// the primary screen is used.
			if (lSource == null)
			{
				return Screen.PrimaryScreen;
			}

			// The element's corners are mapped to screen pixels and truncated to int.
			// Screen.FromRectangle then picks the screen that holds the largest part of the
			// rectangle, so an element spanning two monitors resolves to the one covering more of
			// it.
			var lTopLeft = argWpfControl.PointToScreen(new System.Windows.Point(0, 0));
			var lBottomRight = argWpfControl.PointToScreen(new System.Windows.Point(argWpfControl.ActualWidth, argWpfControl.ActualHeight));

			return Screen.FromRectangle(Rectangle.FromLTRB((int)lTopLeft.X, (int)lTopLeft.Y, (int)lBottomRight.X, (int)lBottomRight.Y));
		}

		/// <summary>
		/// Collects one ScreenSize per monitor from a native enumeration callback. If the
		/// enumeration throws or reports failure, any bounds already gathered are dropped and an
		/// empty list is returned.
		/// </summary>
		public static IReadOnlyCollection<ScreenSize> GetScreenSizes()
		{
			var lScreenSizes = new List<ScreenSize>();

			var lEnumResult = false;
			try
			{
				lEnumResult = Win32Monitor.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
						(monitorHandle, deviceContextHandle, ref screenBoundary, data) =>
						{
							lScreenSizes.Add(new ScreenSize(screenBoundary.Left, screenBoundary.Top, screenBoundary.Right, screenBoundary.Bottom));
							// Returning true continues the enumeration to the next monitor.
							return true;
						},
						IntPtr.Zero);
			}
			catch (Exception ex)
			{
				Log.LogLineAndDebugFail("Failed to enumerate display monitors when getting screen sizes. Error: " + ex.Message);
			}
			
			if (!lEnumResult)
			{
				Log.LogLineAndDebugFail("Failed to enumerate display monitors when getting screen sizes");
				return new List<ScreenSize>();
			}

			return lScreenSizes;
		}

		/// <summary>
		/// Computed on the first read of DefaultMonitorProfile from whichever screen is primary at
		/// that moment, and never refreshed.
		/// </summary>
		[NotNull] static readonly Lazy<string> s_defaultMonitorProfile = new Lazy<string>(() => MonitorProfilePath(Screen.PrimaryScreen));

		/// <summary>
		/// Color directory of the local machine (null machine name), read once into a
		/// 2048-character buffer.
		/// </summary>
		[NotNull] public static readonly Lazy<string> SystemProfileDir = new Lazy<string>(() =>
		{
			int lProfileLength = 2048;
			var lProfileBuff = new StringBuilder(lProfileLength);
			GetColorDirectory(null, lProfileBuff, ref lProfileLength);
			return lProfileBuff.ToString();
		});

		public static string DefaultMonitorProfile => s_defaultMonitorProfile.Value;

		/// <summary>
		/// A screen device name can carry a NUL followed by more characters. Everything from the
		/// first NUL onward is cut so the name works as a lookup key; for example, a NUL at index
		/// 12 leaves the first 12 characters.
		/// </summary>
		static string CleanedDeviceName(Screen argS)
		{
			var lDeviceName = argS.DeviceName;
			var lNull = lDeviceName.IndexOf('\0');
			if (lNull > -1)
			{
				lDeviceName = lDeviceName.Remove(lNull);
			}
			return lDeviceName;
		}

		public static string MonitorProfilePath([NotNull] Screen argScreen)
		{
			// A null screen is replaced by the primary screen.
			argScreen ??= Screen.PrimaryScreen;

			var lDeviceName = CleanedDeviceName(argScreen);

			// cb must hold the structure's marshalled size before the call.
			var lDisplayDevice = new DISPLAY_DEVICE
			{
				cb = Marshal.SizeOf(typeof(DISPLAY_DEVICE))
			};

			// Index 0 takes the first device under this screen name. Its DeviceKey is the key
			// handed to the WCS profile lookups.
			if (EnumDisplayDevices(lDeviceName, 0, ref lDisplayDevice, c_eddGetDeviceInterfaceName))
			{
				var lUserProfilePath = GetUserColorProfileForDevice(lDisplayDevice.DeviceKey);
				if (!string.IsNullOrEmpty(lUserProfilePath))
				{
					return lUserProfilePath;
				}
			}

			// Reached when the device lookup fails or no per-device profile was found.
			return GetDefaultColorProfile();
		}

		/// <summary>
		/// Returns the profile path bound to the graphics device context. It returns an empty
		/// string when GetICMProfile fails and null when the lookup throws, and the context is
		/// released in every case.
		/// </summary>
		public static string GetProfileFromGraphics(Graphics argG)
		{
			var lHdc = argG.GetHdc();

			try
			{
				return GetProfileFromHdc(lHdc);
			}
			catch
			{
				// ignore, fall through
			}
			finally
			{
				argG.ReleaseHdc(lHdc);
			}

			return null;
		}

		static string GetProfileFromHdc(IntPtr argHdc)
		{
			var lCapacity = 2048;
			var lBuffer = new StringBuilder(lCapacity);

			var lRes = GetICMProfile(argHdc, ref lCapacity, lBuffer);
			if (lRes == 0)
			{
				Log.LogLine(Log.TraceLevel.Normal, Log.TraceTag.Viewer, "Error: GetICMProfile failed");
				return string.Empty;
			}

			return lBuffer.ToString();
		}

		static String GetUserColorProfileForDevice(string argDeviceKey)
		{
			// A zero return means the per-user query itself failed, so no per-device profile
			// lookup is attempted.
			if (WcsGetUsePerUserProfiles(argDeviceKey, DeviceClassFlags.CLASS_MONITOR, out var lUsePerUserProfiles) == 0)
			{
				return string.Empty;
			}

			// A nonzero per-user setting selects the current-user scope; zero selects the
			// system-wide scope.
			int lScope = lUsePerUserProfiles != 0 ? c_wcsProfileManagementScopeCurrentUser : c_wcsProfileManagementScopeSystemWide;

			// Two-step read: first the size of the profile name, then the name into a buffer of
			// that capacity, both for an ICC perceptual profile.
			var lSuccessSize = WcsGetDefaultColorProfileSize(
				lScope,
				argDeviceKey,
				c_cptIcc, c_cpstPerceptual,
				1,
				out var lSize);

			if (lSuccessSize)
			{
				var lUserProfileNameBuffer = new StringBuilder(lSize);
				var lSuccessName = WcsGetDefaultColorProfile(
					lScope,
					argDeviceKey,
					c_cptIcc, c_cpstPerceptual,
					1,
					lSize,
					lUserProfileNameBuffer);

				if (lSuccessName)
				{
					// The profile name is joined to the color directory to form the path returned
					// to callers.
					return Path.Combine(SystemProfileDir.Value, lUserProfileNameBuffer.ToString());
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// Resolves the standard sRGB profile in two calls: one without a buffer to get the name
		/// length, then one that fills a buffer of that length.
		/// </summary>
		static string GetDefaultColorProfile()
		{
			var lSuccessSize = GetStandardColorSpaceProfile(IntPtr.Zero,
				ColorSpace.SPACE_sRGB,
				null,
				out var lNameLength);

			// The length-only call counts as usable only when it returns zero. A nonzero result
			// ends the lookup with an empty string.
			if (lSuccessSize != 0)
			{
				return string.Empty;
			}

			var lProfileNameBuffer = new StringBuilder(lNameLength);

			var lSuccessName = GetStandardColorSpaceProfile(IntPtr.Zero,
				ColorSpace.SPACE_sRGB,
				lProfileNameBuffer,
				out lNameLength);

			// The filling call counts as success only when it returns nonzero, which is the
			// opposite test from the length call above.
			if (lSuccessName != 0)
			{
				return Path.Combine(SystemProfileDir.Value, lProfileNameBuffer.ToString());
			}

			return string.Empty;
		}
	}
}
