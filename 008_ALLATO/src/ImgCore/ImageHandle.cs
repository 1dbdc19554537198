/*
 * Wraps native ImgCore pointers (lens, image, bitmap, corresponding points, processor, live-view
 * stream and local-adjustment mask) in SafeHandle subclasses, so the runtime calls the matching
 * ImgCoreDll release function once a wrapper is disposed or finalized. Most types have only a
 * private parameterless constructor, which the interop marshaler uses when a native call returns
 * the handle. Types built with ownsHandle false never release anything. The mask handle also keeps
 * a process-wide count of live masks: creation increments it and release decrements it.
 */
using System;
using System.Security.Permissions;
using System.Drawing;
using System.Threading;
using System.Runtime.ConstrainedExecution;
using System.Xml.Schema;
using System.Reflection;

using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace ImgCore
{
	#region SafeHandle Types

	[Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
	[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
    public class LensHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// The interop marshaler uses this constructor when a native call hands back a lens handle,
        /// and the wrapper owns it so ReleaseHandle will close it.
        /// </summary>
        private LensHandle() : base(true) { }

        /// <summary>
        /// Takes ownership of an existing lens pointer, so IC_LensClose runs on release.
        /// </summary>
        public LensHandle(IntPtr handle) : base(true)
		{
			this.SetHandle(handle);
		}

		/// <summary>
		/// Each read creates a new wrapper around zero, which the base class treats as invalid, so
		/// the runtime never calls ReleaseHandle for it.
		/// </summary>
		public static LensHandle NullHandle
		{
			get { return new LensHandle(IntPtr.Zero); }
		}

		protected override bool ReleaseHandle()
		{
			try
			{
				if (this.handle != IntPtr.Zero)
					ImgCoreDll.IC_LensClose(this.handle);
				this.handle = IntPtr.Zero;
			}
			catch (Exception e)
			{
				// Returning false reports a failed release to the runtime instead of letting the
				// exception escape the release path.
				return false;
			}
			return true;
		}
	}
	
	[Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
	[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
	public class ImageCoreImageHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private ImageCoreImageHandle() : base(true) { }
		
		protected override bool ReleaseHandle()
		{
			try
			{
 					ImgCoreDll.ICIF_Release(this.handle);
				this.handle = IntPtr.Zero;
			}
			catch (Exception e)
			{
				return false;
			}
			return true;
		}
	}
	
	[Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
	[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
	public class ImageCoreBitmapHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private ImageCoreBitmapHandle() : base(true) { }

        /// <summary>
        /// Lets subclasses choose ownership; with ownsHandle false, the runtime never calls
        /// ReleaseHandle, so ICB_Release is skipped.
        /// </summary>
        protected ImageCoreBitmapHandle(bool ownsHandle) : base(ownsHandle) { }

		/// <summary>
		/// A new non-owning wrapper with a zero handle, so disposing it frees nothing.
		/// </summary>
		public static ImageCoreBitmapHandle Empty
		{
			get { return new ImageCoreBitmapHandle(false); }
		}
		
		protected override bool ReleaseHandle()
		{
			ImgCoreDll.ICB_Release(this.handle);
			return true;
		}
	}

    [Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
    [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
    public class CorrespondingImagePointsHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private CorrespondingImagePointsHandle() : base(true) { }

        protected CorrespondingImagePointsHandle(bool ownsHandle)
            : base(ownsHandle) { }

        protected override bool ReleaseHandle()
        {
            ImgCoreDll.IC_ReleaseCorrespondingImagePoints(this.handle);
            return true;
        }
    }

    [Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
    [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
    public class ImageCoreSharedBitmapHandle : ImageCoreBitmapHandle
    {        
        /// <summary>
        /// Marshaled handles of this type are created without ownership, so disposing one leaves
        /// the native bitmap untouched.
        /// </summary>
        private ImageCoreSharedBitmapHandle() : base(false) { }
    }

    [Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
	[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
	public class ImageCoreProcessorHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private ImageCoreProcessorHandle() : base(true) { }

        protected override bool ReleaseHandle()
		{
            ImgCoreDll.ICP_Release(this.handle);
            return true;
		}
	}
	
	[Obfuscation(Exclude = false, ApplyToMembers = true, Feature = "renaming")]
	[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
	public class ImageCoreLiveViewStreamHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private ImageCoreLiveViewStreamHandle() : base(true) { }

		protected override bool ReleaseHandle()
		{
			ImgCoreDll.IC_LiveViewStreamRelease(this.handle);
			return true;
		}
    }

    public class LocalAdjustmentsMaskHandle : SafeHandle
    {
        /// <summary>
        /// Incremented whenever a mask pointer is attached and decremented in ReleaseHandle, using
        /// Interlocked so handles on different threads stay consistent.
        /// </summary>
        public static long LocalAdjustmentsMaskHandlesInMemoryCount = 0;
        
        /// <summary>
        /// Set true by Clone, CloneMove and Create; FromHandle leaves it false.
        /// </summary>
        public bool IsDirty = false;

        /// <summary>
        /// Starts at zero and becomes valid only once SetHandle is called in a factory.
        /// </summary>
        private LocalAdjustmentsMaskHandle(bool ownsHandle)
            : base(IntPtr.Zero, ownsHandle)
        {
        }

        /// <summary>
        /// Holds no mask and owns nothing, so disposing it frees nothing.
        /// </summary>
        public static LocalAdjustmentsMaskHandle Empty => new LocalAdjustmentsMaskHandle(false);

        /// <summary>
        /// Attaches an existing native mask and counts it, whether or not the wrapper owns it.
        /// </summary>
        public static LocalAdjustmentsMaskHandle FromHandle(IntPtr handle, bool ownsHandle)
        {
            var mask = new LocalAdjustmentsMaskHandle(ownsHandle);
            mask.SetHandle(handle);
            mask.AddMemoryPressure(12000000L);
            return mask;
        }

        /// <summary>
        /// Passing this as a SafeHandle keeps the source mask alive for the call. A non-OK result
        /// or a zero pointer yields null; otherwise the copy is owned and marked dirty.
        /// </summary>
        public LocalAdjustmentsMaskHandle Clone()
        {
            IntPtr newMask = IntPtr.Zero;
            if (ImgCoreDll.IC_MaskClone(this, out newMask) != IC_Result.resOK)
                return null;
            if (newMask == IntPtr.Zero)
                return null;

            var newImQb = FromHandle(newMask, true);
            newImQb.IsDirty = true;

            return newImQb;
        }

        /// <summary>
        /// Same as Clone, but the native side also shifts the copy by the given offset; for
        /// example, (5, -3) moves it 5 on x and -3 on y.
        /// </summary>
        public LocalAdjustmentsMaskHandle CloneMove(int move_x, int move_y)
        {
            IntPtr newMask = IntPtr.Zero;
            if (ImgCoreDll.IC_MaskCloneMove(this, out newMask, move_x, move_y) != IC_Result.resOK)
                return null;
            if (newMask == IntPtr.Zero)
                return null;

            var newImQb = FromHandle(newMask, true);
            newImQb.IsDirty = true;

            return newImQb;
        }

        /// <summary>
        /// On failure it returns null, and the unused wrapper still holds zero, so finalizing it
        /// releases nothing and leaves the count unchanged. A 100x50 size passes 5000 to
        /// AddMemoryPressure.
        /// </summary>
        public static LocalAdjustmentsMaskHandle Create(Size size)
        {
            LocalAdjustmentsMaskHandle quickbrushHandle = new LocalAdjustmentsMaskHandle(true);
            IntPtr new_mask;
            IC_Result res = ImgCoreDll.IC_MaskCreate(size.Width, size.Height, out new_mask);
            if (res != IC_Result.resOK)
            {
                return null;
            }
            quickbrushHandle.SetHandle(new_mask);
            quickbrushHandle.IsDirty = true;
            quickbrushHandle.AddMemoryPressure(size.Width * size.Height);
            return quickbrushHandle;
        }

        private void AddMemoryPressure(long bytesAllocated)
        {
            Interlocked.Increment(ref LocalAdjustmentsMaskHandlesInMemoryCount);
        }

        public bool IsLoadedInExternalProcess { get; set; }

        /// <summary>
        /// Only zero counts as invalid here, and the runtime skips ReleaseHandle for invalid
        /// handles.
        /// </summary>
        public override bool IsInvalid
        {
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            [PrePrepareMethod]
            get { return this.handle == IntPtr.Zero; }
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [PrePrepareMethod]
        protected override bool ReleaseHandle()
        {
            bool success = true;
            // The count drops before the pointer check, so every release the runtime performs is
            // counted.
            Interlocked.Decrement(ref LocalAdjustmentsMaskHandlesInMemoryCount);
            if (this.handle != IntPtr.Zero)
            {
                ImgCoreDll.IC_MaskFree(this.handle);
            }
            return success;
        }

        /// <summary>
        /// Routes finalization through Dispose(false), so a mask that was never disposed still
        /// reaches ReleaseHandle.
        /// </summary>
        ~LocalAdjustmentsMaskHandle()
        {
            Dispose(false);
        }
    }

    #endregion
}
