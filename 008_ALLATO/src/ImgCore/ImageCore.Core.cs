/*
 * Declares structs and enums used with native image code: color correction records laid out for
 * marshaling, image, focus and pixel format kinds, sharpening control and sample presets. The two
 * color correction structs use sequential layout with 4-byte packing, so their field order and
 * types must match the native side exactly, and reordering or retyping a field shifts every later
 * offset.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace ImgCore
{
	[StructLayout(LayoutKind.Sequential, Pack = 4), System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
	public struct OC_ColorCorrection {
		/// <summary>
		/// A bool field marshals as a 4-byte Win32 BOOL by default, so this field takes four bytes
		/// in the native layout, as does m_isInverted.
		/// </summary>
		public bool m_isLocal;
		public float m_hueRotation;
		public float m_saturationChange;
		public float m_lightnessChange;
		public IC_RGB32F m_deviceRGB;
		public float m_lowHue;
		public float m_lowSaturation;
		public float m_highHue;
		public float m_highSaturation;
		public float m_smoothness;
		public float m_homogeneity_hue;
		public float m_homogeneity_saturation;
		public float m_homogeneity_lightness;
		/// <summary>
		/// Marshals the Pietype value as a 32-bit unsigned integer, and its members are 0 to 3.
		/// </summary>
		[MarshalAs(UnmanagedType.U4)]
		public Pietype m_pieType;
		public bool m_isInverted;
	};

	[StructLayout(LayoutKind.Sequential, Pack = 4), System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
	public struct OC_ColorCorrectionList {
		public UInt32 count;
		/// <summary>
		/// This is a fixed inline block of 32 records, so the managed array must hold 32 elements
		/// when marshaled, and count is a separate field rather than being taken from the array's
		/// length.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public OC_ColorCorrection[] corrections;
	}

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_lvsImageScaleMode
	{
		IC_lvsImageScaleModeNone,
		IC_lvsImageScaleModeSensorPlus,
		IC_lvsImageScaleModeIQ250_Scale3
	}

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_lvsImageSubType
	{
		lvsImageSubTypeNone,
		lvsImageSubTypePackedGreen16
	}

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_lvsFocusRectStatus
	{
		/// <summary>
		/// Members run 0 to 7 in declaration order, and Unknown is 0, the default.
		/// </summary>
		IC_lvsFocusRectStatusUnknown,
		IC_lvsFocusRectStatusError,
		IC_lvsFocusRectStatusNoData,
		IC_lvsFocusRectStatusNoCover,
		IC_lvsFocusRectStatusOutOfFocus,
		IC_lvsFocusRectStatusZoomOut,
		IC_lvsFocusRectStatusZoomToFocus,
		IC_lvsFocusRectStatusInFocus
	}

	/// <summary>
	/// Denotes different image types that can be present in an OCImage instance. Not all images are available at once.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_lvsImageType
	{
		/// <summary>
		/// Only this enum in the file assigns explicit values, while the others number their
		/// members from 0 in declaration order, so inserting a member into one of them shifts every
		/// later value.
		/// </summary>
		lvsImageType_Undefined = 0,
		lvsImageType_RGB_8 = 1,
		lvsImageType_BGR_8 = 2,
		lvsImageType_RGBX_8 = 3,
		lvsImageType_BGRX_8 = 4,
		lvsImageType_RGB_16 = 5,
		lvsImageType_BGR_16 = 6,
		lvsImageType_BAYER_16 = 7,
		lvsImageType_JPG = 8,
		lvsImageType_RAW = 9
	}

	/// <summary>
	/// Contains a structure with sample values and a name to use for 
	/// swb (gray sampling) calculation.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public struct SWBPreset
	{
		public float r;
		public float g;
		public float b;
		public string name;
	}

	/// <summary>
	/// Contains the settings used to initialize OpenCL processing.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public struct OpenCLInitSettings
	{
		public bool BenchmarkIsSet;
		public float Benchmark;
	}


	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum PixelFormat
	{
		ipfNULL,
		ipfCameraCoreBayer,
		ipfRGB8,
		ipfRGB16,
		ipfRGB32F,
		ipfARGB8,
		ipfR11G10B11,
		ipfR11G10B10F
	}

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_outputSharpeningCtrl
	{
		/// <summary>
		/// With implicit values, Screen is 0, Print is 1, the lens tool is 2 and the sharpening
		/// tool is 3.
		/// </summary>
		Screen,
		Print,
		// Output sharpening taken from the lens tool or from the sharpening tool.
		IC_OSHARPENING_CONTROL_LENS_TOOL,
		IC_OSHARPENING_CONTROL_SHARPENING_TOOL
	}

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum Pietype : int {
		pie_smooth,
		pie_spot,
		pie_tweak,
		pie_skin
	};
}
