using System;
using System.Reflection;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace ImgCore
{
	/// <summary>
	/// An ICC profile opened by POColorProfileCreate.
	/// </summary>
	[Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	public class ImageCoreColorProfileHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private ImageCoreColorProfileHandle() : base(true) { }

		protected override bool ReleaseHandle()
		{
			ImgCoreDll.POColorProfileRelease(this.handle);
			return true;
		}
	}

	/// <summary>
	/// A gradation curve made by ICGC_Create.
	/// </summary>
	[Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	public class ImageCoreGradationCurveHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private ImageCoreGradationCurveHandle() : base(true) { }

		protected override bool ReleaseHandle()
		{
			ImgCoreDll.ICGC_Release(this.handle);
			return true;
		}
	}

	/// <summary>
	/// A lens cast calibration (LCC) read from a sidecar or a buffer.
	/// </summary>
	[Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	public class SafeLCCSideCarHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeLCCSideCarHandle() : base(true) { }

		private SafeLCCSideCarHandle(bool ownsHandle) : base(ownsHandle) { }

		/// <summary>
		/// Does not own its handle, so disposing it never closes an LCC.
		/// </summary>
		public static SafeLCCSideCarHandle Empty => new SafeLCCSideCarHandle(false);

		protected override bool ReleaseHandle()
		{
			ImgCoreDll.IC_CloseLCC(this.handle);
			return true;
		}
	}

	/// <summary>
	/// The AI dust detector made by IC_CreateDustDetector.
	/// </summary>
	[Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	public class DustDetectorHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private DustDetectorHandle() : base(true) { }

		protected override bool ReleaseHandle()
		{
			ImgCoreDll.IC_ReleaseDustDetector(this.handle);
			return true;
		}
	}

	/// <summary>
	/// A composition found by IC_AutoCropExtractComposition.
	/// </summary>
	[Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	public class AutoCropCompositionHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private AutoCropCompositionHandle() : base(true) { }

		protected override bool ReleaseHandle()
		{
			ImgCoreDll.IC_AutoCropCompositionRelease(this.handle);
			return true;
		}
	}

	/// <summary>
	/// A mask produced by a segmentation session.
	/// </summary>
	[Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	public class SegmentationMaskHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SegmentationMaskHandle() : base(true) { }

		protected override bool ReleaseHandle()
		{
			ImgCoreDll.IC_SegmentationMaskRelease(this.handle);
			return true;
		}
	}

	/// <summary>
	/// A retouching mask creator bound to the faces of one image.
	/// </summary>
	[Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	public class RetouchingMaskCreatorHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private RetouchingMaskCreatorHandle() : base(true) { }

		/// <summary>
		/// Creates the mask of one type for the face with this index.
		/// </summary>
		public IC_Result CreateMask(uint argFaceIndex, IC_RetouchingMaskType argMaskType, ImageCoreProcessorHandle argProcessor, string argDenoisePath, out SegmentationMaskHandle argMask)
		{
			return ImgCoreDll.IC_RetouchingMaskCreatorCreateMask(this, argFaceIndex, argMaskType, argProcessor, argDenoisePath, out argMask);
		}

		protected override bool ReleaseHandle()
		{
			ImgCoreDll.IC_RetouchingMaskCreatorRelease(this.handle);
			return true;
		}
	}
}
