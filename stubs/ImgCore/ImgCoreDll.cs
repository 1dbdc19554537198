// Stand-in for the native image engine (ImgCoreDll.dll) that ImgCore.ImgCoreDll binds. The engine
// is a raw renderer that cannot be had here; this managed class gives the entry points the code
// calls. It keeps what it is given (handles it handed out, image files and their sizes, bitmaps,
// gradation curves, colour profiles read from their files, masks and their sizes, settings) and
// answers from that. It renders nothing: calls that would need the renderer answer resUnsupported,
// and processing to files writes blank images of the output size.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace ImgCore
{
	public static partial class ImgCoreDll
	{
		public static string BuildRevision => "stand-in";

		#region Handle table

		private static readonly ConcurrentDictionary<long, object> s_objects = new ConcurrentDictionary<long, object>();
		private static long s_lastId;

		private static IntPtr Add(object argObject)
		{
			var id = System.Threading.Interlocked.Increment(ref s_lastId);
			s_objects[id] = argObject;
			return new IntPtr(id);
		}

		private static T Get<T>(IntPtr argHandle) where T : class
		{
			return s_objects.TryGetValue(argHandle.ToInt64(), out var value) ? value as T : null;
		}

		private static T Get<T>(SafeHandle argHandle) where T : class
		{
			return argHandle == null || argHandle.IsInvalid || argHandle.IsClosed ? null : Get<T>(argHandle.DangerousGetHandle());
		}

		private static void Remove(IntPtr argHandle)
		{
			if (s_objects.TryRemove(argHandle.ToInt64(), out var value))
				(value as IDisposable)?.Dispose();
		}

		/// <summary>
		/// Builds the handle wrapper the way the interop marshaller does: through its non-public
		/// constructor, then sets the raw value.
		/// </summary>
		private static T Wrap<T>(IntPtr argHandle) where T : SafeHandle
		{
			var wrapper = (T)Activator.CreateInstance(typeof(T), true);
			typeof(SafeHandle).GetMethod("SetHandle", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(wrapper, new object[] { argHandle });
			return wrapper;
		}

		#endregion

		#region Engine

		private static bool s_initialized;
		private static string s_configFile;
		private static string s_logFile;
		private static string s_lensDatabase;
		private static readonly ConcurrentQueue<KeyValuePair<string, int?>> s_analytics = new ConcurrentQueue<KeyValuePair<string, int?>>();

		public static IC_Result IC_StaticInit()
		{
			s_initialized = true;
			return IC_Result.resOK;
		}

		public static IC_Result IC_StaticInit(uint argHeapSize)
		{
			return IC_StaticInit();
		}

		public static IC_Result IC_StaticShutdown()
		{
			if (!s_initialized)
				return IC_Result.resStaticInitNotCalled;
			s_initialized = false;
			return IC_Result.resOK;
		}

		public static IC_Result IC_LoadConfigFile(string argPath, bool argReplace)
		{
			if (!File.Exists(argPath))
				return IC_Result.resFileOpenError;
			s_configFile = argPath;
			return IC_Result.resOK;
		}

		public static IC_Result IC_InitializeLogging(string argFileName, bool argAppend, bool argTimestamps)
		{
			if (string.IsNullOrEmpty(argFileName))
				return IC_Result.resInvalidParameter;
			try
			{
				if (!argAppend)
					File.WriteAllText(argFileName, string.Empty);
				else
					File.AppendAllText(argFileName, string.Empty);
			}
			catch (Exception)
			{
				return IC_Result.resFileError;
			}
			s_logFile = argFileName;
			return IC_Result.resOK;
		}

		public static void IC_Log(string argMessage)
		{
			var logFile = s_logFile;
			if (logFile != null)
				File.AppendAllText(logFile, argMessage + Environment.NewLine);
		}

		public static IC_Result IC_LensDBLoad(string argPath)
		{
			if (!File.Exists(argPath) && !Directory.Exists(argPath))
				return IC_Result.resFileOpenError;
			s_lensDatabase = argPath;
			return IC_Result.resOK;
		}

		public static string IC_GetGlobalInfoBlockTransitional(int argEngine)
		{
			return InfoLine("IB_I_ENGINE", argEngine.ToString()) + InfoLine("IB_S_REVISION", BuildRevision);
		}

		public static string IC_GetMetadataTemplateEx()
		{
			return string.Join("\n", new[] { "IB_S_BASIC_FILENAME", "IB_S_EXP_FORMAT", "IB_I_WIDTH", "IB_I_HEIGHT" });
		}

		public static string IC_GetSupportedProductNames()
		{
			return string.Empty;
		}

		public static IC_Result IC_UserAnalyticsStr(out string argEventName, out int? argFeatureValue)
		{
			if (s_analytics.TryDequeue(out var item))
			{
				argEventName = item.Key;
				argFeatureValue = item.Value;
				return IC_Result.resOK;
			}
			argEventName = null;
			argFeatureValue = null;
			return IC_Result.resItemNotFound;
		}

		public static string ICS_ResultToString(IC_Result argResult)
		{
			return argResult.ToString();
		}

		public static void ICS_Release(IntPtr argHandle)
		{
			Remove(argHandle);
		}

		public static IntPtr ICM_AllocMemory(uint argSize)
		{
			return Marshal.AllocHGlobal((int)argSize);
		}

		public static void ICM_FreeMemory(IntPtr argPointer)
		{
			if (argPointer != IntPtr.Zero)
				Marshal.FreeHGlobal(argPointer);
		}

		#endregion

		#region Images

		private sealed class ImageFile
		{
			public string Path;
			public string ProxyPath;
			public int Width;
			public int Height;
			public string Format;
			public byte[] Bytes;
		}

		private static readonly Dictionary<string, string> s_formats = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ ".jpg", "JPEG" }, { ".jpeg", "JPEG" }, { ".tif", "TIFF" }, { ".tiff", "TIFF" }, { ".png", "PNG" }, { ".bmp", "BMP" },
			// A DNG (the multi-image outputs) is a TIFF-structured file.
			{ ".dng", "TIFF" },
		};

		private static string InfoLine(string argName, string argValue)
		{
			return argName + " = " + argValue + "\r";
		}

		private static ImageFile ReadImage(string argPath, byte[] argBytes)
		{
			var extension = Path.GetExtension(argPath ?? string.Empty);
			if (!s_formats.TryGetValue(extension, out var format))
				return null;
			try
			{
				var bytes = argBytes ?? File.ReadAllBytes(argPath);
				using (var stream = new MemoryStream(bytes))
				using (var image = System.Drawing.Image.FromStream(stream, false, false))
				{
					return new ImageFile { Path = argPath, Width = image.Width, Height = image.Height, Format = format, Bytes = bytes };
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static IC_Result ICIF_CanHandle(string argPath, out uint argFileClassification)
		{
			argFileClassification = 0;
			var image = ReadImage(argPath, null);
			if (image == null)
				return IC_Result.resUnsupportedFile;
			argFileClassification = (uint)IC_ImageFileConfiguration.IC_ImageFileAll;
			return IC_Result.resOK;
		}

		public static ImageCoreImageHandle ICIF_Create(string argPath, string argProxyPath)
		{
			var image = ReadImage(argPath, null);
			if (image == null)
				return Wrap<ImageCoreImageHandle>(IntPtr.Zero);
			image.ProxyPath = argProxyPath;
			return Wrap<ImageCoreImageHandle>(Add(image));
		}

		public static ImageCoreImageHandle ICIF_CreateStream(string argPath, IStream argStream, int argOffset, uint argLength)
		{
			var bytes = new byte[argLength];
			if (argStream != null)
			{
				argStream.Seek(argOffset, 0, IntPtr.Zero);
				argStream.Read(bytes, (int)argLength, IntPtr.Zero);
			}
			var image = ReadImage(argPath, bytes);
			return Wrap<ImageCoreImageHandle>(image == null ? IntPtr.Zero : Add(image));
		}

		public static void ICIF_Release(IntPtr argHandle)
		{
			Remove(argHandle);
		}

		public static void ICIF_SetFileName(ImageCoreImageHandle argHandle, string argPath, string argProxyPath)
		{
			var image = Get<ImageFile>(argHandle);
			if (image == null)
				return;
			image.Path = argPath;
			image.ProxyPath = argProxyPath;
		}

		public static IC_Result IC_GetProxyDimensions(ImageCoreImageHandle argHandle, string argProxyPath, out int argWidth, out int argHeight)
		{
			argWidth = argHeight = 0;
			var image = Get<ImageFile>(argHandle);
			if (image == null)
				return IC_Result.resInvalidParameter;
			if (string.IsNullOrEmpty(argProxyPath) || !File.Exists(argProxyPath))
				return IC_Result.resProxyNotFound;
			argWidth = image.Width;
			argHeight = image.Height;
			return IC_Result.resOK;
		}

		/// <summary>
		/// The common and metadata blocks hold what the file itself says: name, format and size.
		/// The other blocks (ranges, defaults) come from the engine's camera tables and are empty.
		/// </summary>
		public static string IC_GetInfoBlockTransitional(ImageCoreImageHandle argHandle, int argEngine, IC_InfoBlockType argType)
		{
			var image = Get<ImageFile>(argHandle);
			if (image == null || (argType != IC_InfoBlockType.infbMetaData && argType != IC_InfoBlockType.infbCommon))
				return string.Empty;
			return InfoLine("IB_S_BASIC_FILENAME", Path.GetFileName(image.Path))
				+ InfoLine("IB_S_EXP_FORMAT", image.Format)
				+ InfoLine("IB_I_WIDTH", image.Width.ToString())
				+ InfoLine("IB_I_HEIGHT", image.Height.ToString());
		}

		/// <summary>
		/// The XMP packet embedded in the file, if it has one.
		/// </summary>
		public static string IC_GetXMPBlock(ImageCoreImageHandle argHandle)
		{
			var image = Get<ImageFile>(argHandle);
			if (image == null)
				return string.Empty;
			var text = Encoding.UTF8.GetString(image.Bytes);
			int start = text.IndexOf("<x:xmpmeta", StringComparison.Ordinal);
			int end = text.IndexOf("</x:xmpmeta>", StringComparison.Ordinal);
			return start < 0 || end < start ? string.Empty : text.Substring(start, end - start + "</x:xmpmeta>".Length);
		}

		public static bool ICIF_IsFromDSLR(ImageCoreImageHandle argHandle) => false;

		public static bool ICIF_IsMovie(ImageCoreImageHandle argHandle) => false;

		public static bool ICIF_CanEIP(ImageCoreImageHandle argHandle) => false;

		/// <summary>
		/// Every file this stand-in opens is an already processed (non-raw) picture.
		/// </summary>
		public static bool ICIF_IsProcessed(ImageCoreImageHandle argHandle) => Get<ImageFile>(argHandle) != null;

		public static bool ICIF_CanReceiveLCC(ImageCoreImageHandle argHandle) => false;

		public static bool ICIF_CanApplyChromaticAberration(ImageCoreImageHandle argHandle) => false;

		public static bool ICIF_CanAnalyseChromaticAberration(ImageCoreImageHandle argHandle) => false;

		public static int IC_MatchLCC(ImageCoreImageHandle argImage, SafeLCCSideCarHandle argLcc) => 0;

		public static IC_Result IC_RGBToKelvinTint(ImageCoreImageHandle argHandle, float argRed, float argGreen, float argBlue, out float argKelvin, out float argTint)
		{
			argKelvin = argTint = 0;
			return IC_Result.resUnsupported;
		}

		public static IC_Result IC_KelvinTintToRGB(ImageCoreImageHandle argHandle, float argKelvin, float argTint, out float argRed, out float argGreen, out float argBlue)
		{
			argRed = argGreen = argBlue = 0;
			return IC_Result.resUnsupported;
		}

		public static bool ProxyFileExists(string argPath) => !string.IsNullOrEmpty(argPath) && File.Exists(argPath);

		public static IC_Result IC_ProxyExists(string argProxyPath)
		{
			return ProxyFileExists(argProxyPath) ? IC_Result.resOK : IC_Result.resProxyNotFound;
		}

		public static IC_Result IC_ProxyValid(string argProxyPath, string argImagePath, uint argFlags)
		{
			return ProxyFileExists(argProxyPath) && File.Exists(argImagePath) ? IC_Result.resOK : IC_Result.resProxyNotFound;
		}

		#endregion

		#region Bitmaps

		private sealed class PixelBuffer : IDisposable
		{
			public int Width;
			public int Height;
			public IntPtr Data;

			public int Stride => Width * 4;

			public void Dispose()
			{
				if (Data != IntPtr.Zero)
					Marshal.FreeHGlobal(Data);
				Data = IntPtr.Zero;
			}
		}

		public static ImageCoreBitmapHandle ICB_Create()
		{
			return Wrap<ImageCoreBitmapHandle>(Add(new PixelBuffer()));
		}

		public static ImageCoreBitmapHandle ICB_CreateARGB8(int argWidth, int argHeight)
		{
			if (argWidth <= 0 || argHeight <= 0)
				return Wrap<ImageCoreBitmapHandle>(IntPtr.Zero);
			var buffer = new PixelBuffer { Width = argWidth, Height = argHeight };
			buffer.Data = Marshal.AllocHGlobal(buffer.Stride * argHeight);
			Marshal.Copy(new byte[buffer.Stride * argHeight], 0, buffer.Data, buffer.Stride * argHeight);
			return Wrap<ImageCoreBitmapHandle>(Add(buffer));
		}

		public static IntPtr ICB_GetData(ImageCoreBitmapHandle argHandle) => Get<PixelBuffer>(argHandle)?.Data ?? IntPtr.Zero;

		public static int ICB_GetStride(ImageCoreBitmapHandle argHandle) => Get<PixelBuffer>(argHandle)?.Stride ?? 0;

		public static int ICB_GetWidth(ImageCoreBitmapHandle argHandle) => Get<PixelBuffer>(argHandle)?.Width ?? 0;

		public static int ICB_GetHeight(ImageCoreBitmapHandle argHandle) => Get<PixelBuffer>(argHandle)?.Height ?? 0;

		public static IC_Result ICB_DumpToFile(ImageCoreBitmapHandle argHandle, string argPath)
		{
			var buffer = Get<PixelBuffer>(argHandle);
			if (buffer == null || buffer.Data == IntPtr.Zero)
				return IC_Result.resInvalidBitmapRef;
			using (var bitmap = new System.Drawing.Bitmap(buffer.Width, buffer.Height, buffer.Stride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, buffer.Data))
			{
				bitmap.Save(argPath, System.Drawing.Imaging.ImageFormat.Bmp);
			}
			return IC_Result.resOK;
		}

		public static void ICB_Release(IntPtr argHandle)
		{
			Remove(argHandle);
		}

		#endregion

		#region Gradation curves

		private sealed class GradationCurve
		{
			public IC_POINTF[] Points = { new IC_POINTF { x = 0, y = 0 }, new IC_POINTF { x = 1, y = 1 } };
		}

		public static ImageCoreGradationCurveHandle ICGC_Create()
		{
			return Wrap<ImageCoreGradationCurveHandle>(Add(new GradationCurve()));
		}

		public static void ICGC_Reset(ImageCoreGradationCurveHandle argHandle)
		{
			var curve = Get<GradationCurve>(argHandle);
			if (curve != null)
				curve.Points = new GradationCurve().Points;
		}

		public static void ICGC_SetCurve(ImageCoreGradationCurveHandle argHandle, ref IC_GradationCurve argCurve)
		{
			var curve = Get<GradationCurve>(argHandle);
			if (curve == null)
				return;
			var points = new List<IC_POINTF> { argCurve.StartPoint };
			for (int i = 0; i < argCurve.count; i++)
				points.Add(argCurve.points[i]);
			points.Add(argCurve.EndPoint);
			curve.Points = points.OrderBy(p => p.x).ToArray();
		}

		/// <summary>
		/// The curve runs straight between its points and stays flat beyond its ends.
		/// </summary>
		public static float ICGC_GetValueForX(ImageCoreGradationCurveHandle argHandle, float argX)
		{
			var points = Get<GradationCurve>(argHandle)?.Points;
			if (points == null)
				return argX;
			if (argX <= points[0].x)
				return points[0].y;
			for (int i = 1; i < points.Length; i++)
			{
				if (argX <= points[i].x)
				{
					var a = points[i - 1];
					var b = points[i];
					return b.x == a.x ? b.y : a.y + (b.y - a.y) * (argX - a.x) / (b.x - a.x);
				}
			}
			return points[points.Length - 1].y;
		}

		public static void ICGC_Release(IntPtr argHandle)
		{
			Remove(argHandle);
		}

		#endregion

		#region Colour profiles

		/// <summary>
		/// An ICC profile as read from its file: the header's colour space and class, and the
		/// description as its name.
		/// </summary>
		private sealed class ColorProfile
		{
			public byte[] Bytes;
			public string Name;

			public ICC_ProfileSignature ColorSpace => (ICC_ProfileSignature)ReadUInt32(Bytes, 16);

			public uint ProfileClass => ReadUInt32(Bytes, 12);

			public bool IsValid => Bytes.Length >= 132 && ReadUInt32(Bytes, 36) == 0x61637370; // 'acsp'
		}

		private static uint ReadUInt32(byte[] argBytes, int argOffset)
		{
			if (argBytes == null || argOffset + 4 > argBytes.Length)
				return 0;
			return (uint)(argBytes[argOffset] << 24 | argBytes[argOffset + 1] << 16 | argBytes[argOffset + 2] << 8 | argBytes[argOffset + 3]);
		}

		private static void WriteUInt32(byte[] argBytes, int argOffset, uint argValue)
		{
			argBytes[argOffset] = (byte)(argValue >> 24);
			argBytes[argOffset + 1] = (byte)(argValue >> 16);
			argBytes[argOffset + 2] = (byte)(argValue >> 8);
			argBytes[argOffset + 3] = (byte)argValue;
		}

		private const uint c_descTag = 0x64657363; // 'desc'
		private const uint c_mlucType = 0x6D6C7563; // 'mluc'

		/// <summary>
		/// The profile description: the ASCII text of a version 2 'desc' tag, or the first record of
		/// a version 4 'mluc' one.
		/// </summary>
		private static string ReadDescription(byte[] argBytes)
		{
			uint count = ReadUInt32(argBytes, 128);
			for (int i = 0; i < count; i++)
			{
				int entry = 132 + i * 12;
				if (ReadUInt32(argBytes, entry) != c_descTag)
					continue;
				int offset = (int)ReadUInt32(argBytes, entry + 4);
				if (ReadUInt32(argBytes, offset) == c_mlucType)
				{
					int length = (int)ReadUInt32(argBytes, offset + 20);
					int start = offset + (int)ReadUInt32(argBytes, offset + 24);
					return start + length <= argBytes.Length ? Encoding.BigEndianUnicode.GetString(argBytes, start, length).TrimEnd('\0') : null;
				}
				int asciiLength = (int)ReadUInt32(argBytes, offset + 8);
				return offset + 12 + asciiLength <= argBytes.Length ? Encoding.ASCII.GetString(argBytes, offset + 12, asciiLength).TrimEnd('\0') : null;
			}
			return null;
		}

		/// <summary>
		/// The profile's bytes with a version 2 'desc' tag holding the given name appended and the
		/// tag table pointed at it.
		/// </summary>
		private static byte[] WithDescription(byte[] argBytes, string argName)
		{
			var ascii = Encoding.ASCII.GetBytes(argName + "\0");
			var tag = new byte[12 + ascii.Length + 4 + 4 + 2 + 1 + 67];
			WriteUInt32(tag, 0, c_descTag);
			WriteUInt32(tag, 8, (uint)ascii.Length);
			Array.Copy(ascii, 0, tag, 12, ascii.Length);
			int tagOffset = (argBytes.Length + 3) & ~3;
			var result = new byte[tagOffset + tag.Length];
			Array.Copy(argBytes, result, argBytes.Length);
			Array.Copy(tag, 0, result, tagOffset, tag.Length);
			uint count = ReadUInt32(result, 128);
			for (int i = 0; i < count; i++)
			{
				int entry = 132 + i * 12;
				if (ReadUInt32(result, entry) == c_descTag)
				{
					WriteUInt32(result, entry + 4, (uint)tagOffset);
					WriteUInt32(result, entry + 8, (uint)tag.Length);
				}
			}
			WriteUInt32(result, 0, (uint)result.Length);
			return result;
		}

		private static ColorProfile LoadProfile(byte[] argBytes)
		{
			var profile = new ColorProfile { Bytes = argBytes };
			if (!profile.IsValid)
				return null;
			profile.Name = ReadDescription(argBytes);
			return profile;
		}

		private static ColorProfile LoadProfile(string argPath)
		{
			if (string.IsNullOrEmpty(argPath))
				return null;
			if (s_loadedProfiles.TryGetValue(argPath, out var loaded))
				return loaded;
			return File.Exists(argPath) ? LoadProfile(File.ReadAllBytes(argPath)) : null;
		}

		/// <summary>
		/// Profiles handed over as buffers, found again by the key they were given under.
		/// </summary>
		private static readonly ConcurrentDictionary<string, ColorProfile> s_loadedProfiles = new ConcurrentDictionary<string, ColorProfile>();

		public static ImageCoreColorProfileHandle POColorProfileCreate(string argPath)
		{
			var profile = LoadProfile(argPath);
			return Wrap<ImageCoreColorProfileHandle>(profile == null ? IntPtr.Zero : Add(profile));
		}

		public static void POColorProfileRelease(IntPtr argHandle)
		{
			Remove(argHandle);
		}

		public static bool POColorProfileIsValid(ImageCoreColorProfileHandle argHandle) => Get<ColorProfile>(argHandle)?.IsValid ?? false;

		public static ICC_ProfileSignature POColorProfileGetColorSpace(ImageCoreColorProfileHandle argHandle) => Get<ColorProfile>(argHandle)?.ColorSpace ?? ICC_ProfileSignature.Unknown;

		/// <summary>
		/// The description, as an ANSI string the caller frees with POFreeGlobal.
		/// </summary>
		public static IntPtr POColorProfileGetName(ImageCoreColorProfileHandle argHandle)
		{
			return Marshal.StringToHGlobalAnsi(Get<ColorProfile>(argHandle)?.Name ?? string.Empty);
		}

		public static void POFreeGlobal(IntPtr argPointer)
		{
			Marshal.FreeHGlobal(argPointer);
		}

		public static ColorProfileClass POColorProfileGetProfileClass(ImageCoreColorProfileHandle argHandle)
		{
			switch (Get<ColorProfile>(argHandle)?.ProfileClass ?? 0)
			{
				case 0x6D6E7472: return ColorProfileClass.Monitor;    // 'mntr'
				case 0x70727472: return ColorProfileClass.Printer;    // 'prtr'
				case 0x73636E72: return ColorProfileClass.Scanner;    // 'scnr'
				case 0x6C696E6B: return ColorProfileClass.Link;       // 'link'
				case 0x61627374: return ColorProfileClass.Abstract;   // 'abst'
				case 0x6E6D636C: return ColorProfileClass.Named;      // 'nmcl'
				default: return ColorProfileClass.Colorspace;         // 'spac'
			}
		}

		public static IntPtr IC_ColorProfileLoad(string argPath)
		{
			var profile = LoadProfile(argPath);
			return profile == null ? IntPtr.Zero : Add(profile);
		}

		public static IC_Result IC_ColorProfileLoadBuffer(string argKey, IntPtr argData, uint argSize)
		{
			var bytes = new byte[argSize];
			Marshal.Copy(argData, bytes, 0, (int)argSize);
			var profile = LoadProfile(bytes);
			if (profile == null)
				return IC_Result.resProfileError;
			s_loadedProfiles[argKey] = profile;
			return IC_Result.resOK;
		}

		/// <summary>
		/// Colour edits are the engine's own colour algorithm; the stand-in hands back a copy of the
		/// profile without them.
		/// </summary>
		public static IntPtr IC_ColorProfileApplyEdits(IntPtr argProfile, ref OC_ColorCorrectionList argCorrections)
		{
			var profile = Get<ColorProfile>(argProfile);
			return profile == null ? IntPtr.Zero : Add(new ColorProfile { Bytes = profile.Bytes, Name = profile.Name });
		}

		public static void IC_ColorProfileSetName(IntPtr argProfile, string argName)
		{
			var profile = Get<ColorProfile>(argProfile);
			if (profile == null || argName == null)
				return;
			profile.Bytes = WithDescription(profile.Bytes, argName);
			profile.Name = argName;
		}

		public static void IC_ColorProfileRelease(IntPtr argProfile)
		{
			Remove(argProfile);
		}

		/// <summary>
		/// The profile's bytes in memory the caller frees with ICM_FreeMemory.
		/// </summary>
		public static IC_ERROR IC_ColorProfileRebuild(IntPtr argProfile, out IntPtr argData, out uint argSize)
		{
			var profile = Get<ColorProfile>(argProfile);
			argData = IntPtr.Zero;
			argSize = 0;
			if (profile == null)
				return IC_ERROR.IC_ERROR_FAILED;
			argSize = (uint)profile.Bytes.Length;
			argData = ICM_AllocMemory(argSize);
			Marshal.Copy(profile.Bytes, 0, argData, profile.Bytes.Length);
			return IC_ERROR.IC_ERROR_OK;
		}

		public static IC_Result IC_GetICCProfileAsBytes(string argColorProfile, OC_ColorCorrectionList argCorrections, out IntPtr argData, out int argSize)
		{
			var profile = LoadProfile(argColorProfile);
			argData = IntPtr.Zero;
			argSize = 0;
			if (profile == null)
				return IC_Result.resProfileError;
			argSize = profile.Bytes.Length;
			argData = ICM_AllocMemory((uint)argSize);
			Marshal.Copy(profile.Bytes, 0, argData, argSize);
			return IC_Result.resOK;
		}

		#endregion
	}
}
