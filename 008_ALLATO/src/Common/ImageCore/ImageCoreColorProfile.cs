/*
 * Wraps a native color profile handle and reads its validity, color space, name and class through
 * the native library. Two static helpers work on profiles without an instance: one rebuilds a
 * profile and copies it into a managed byte array, and the other loads a profile file, applies
 * color edits, optionally renames the result and returns its bytes. Native memory from each call
 * is freed right after its contents are copied.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Reflection;

namespace ALLATO.Common.ImageCore
{
	[Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
	public sealed class ImageCoreColorProfile : IDisposable
	{
		ImgCore.ImageCoreColorProfileHandle handle = null;

		/// <summary>
		/// Throws when the native side returns an invalid handle, so a constructed instance always
		/// holds a handle that was valid at creation.
		/// </summary>
		public ImageCoreColorProfile(string path)
		{
			handle = ImgCore.ImgCoreDll.POColorProfileCreate(path);
			if (handle.IsInvalid)
			{
				throw new Exception("Could not create ColorProfile: " + path);
			}
		}

		public void Dispose()
		{
			if ((handle != null) && (!handle.IsInvalid))
				handle.Dispose();

			GC.SuppressFinalize(this);
		}

		public static string GetSupportedProductNames()
		{
			return ImgCore.ImgCoreDll.IC_GetSupportedProductNames();
		}

		public bool IsValid { get { return ImgCore.ImgCoreDll.POColorProfileIsValid(handle); } }

		public ProfileColorSpace ProfileType
		{
			get
			{
				var argb = ImgCore.ImgCoreDll.POColorProfileGetColorSpace(handle);
				// Only RGB, CMYK and GRAY signatures map to a named value; any other signature
				// gives Unknown.
				switch (argb)
				{
					case ImgCore.ICC_ProfileSignature.RGB:
						return ProfileColorSpace.RGB;
					case ImgCore.ICC_ProfileSignature.CMYK:
						return ProfileColorSpace.CMYK;
					case ImgCore.ICC_ProfileSignature.GRAY:
						return ProfileColorSpace.GRAY;
					default:
						return ProfileColorSpace.Unknown;
				}
			}
		}

		public string Name
		{
			get
			{
				var strPtr = ImgCore.ImgCoreDll.POColorProfileGetName(handle);
				// The ANSI string must be copied before POFreeGlobal releases the native buffer it
				// points into.
				var result = Marshal.PtrToStringAnsi(strPtr);
				ImgCore.ImgCoreDll.POFreeGlobal(strPtr);
				return result;
			}
		}

		public ImgCore.ColorProfileClass Class
		{
			get
			{
				return ImgCore.ImgCoreDll.POColorProfileGetProfileClass(handle);
			}
		}

		public static byte[] CopyProfileToByteArray(IntPtr profile)
		{
			IntPtr pProfile;
			uint pProfileSize;
			// Returns null when the rebuild call reports any code other than OK; on success the
			// rebuilt bytes are copied and the native buffer is freed.
			var ret_code = ImgCore.ImgCoreDll.IC_ColorProfileRebuild(profile, out pProfile, out pProfileSize);
			if (ret_code == ImgCore.IC_ERROR.IC_ERROR_OK)
			{
				// Copy profile
				var res = new byte[pProfileSize];
				Marshal.Copy(pProfile, res, 0, (int)pProfileSize);
				ImgCore.ImgCoreDll.ICM_FreeMemory(pProfile);
				return res;
			}
			return null;
		}

		public static byte[] MakeNewProfileWithColorEditsApplied(string colorProfilePath, ImgCore.OC_ColorCorrectionList colorCorrectionList, string newName)
		{
			var original = ImgCore.ImgCoreDll.IC_ColorProfileLoad(colorProfilePath);
			if (original == IntPtr.Zero)
				return null;

			try
			{
				// Apply edits to profile, getting new profile handle
				var newProf = ImgCore.ImgCoreDll.IC_ColorProfileApplyEdits(original, ref colorCorrectionList);
				if (newProf == IntPtr.Zero)
					return null;

				try
				{
					// Change name to the given name
					if (!String.IsNullOrEmpty(newName))
						ImgCore.ImgCoreDll.IC_ColorProfileSetName(newProf, newName);

					// Return output
					return CopyProfileToByteArray(newProf);
				}
				finally
				{
					ImgCore.ImgCoreDll.IC_ColorProfileRelease(newProf);
				}
			}
			finally
			{
				ImgCore.ImgCoreDll.IC_ColorProfileRelease(original);
			}
		}
	}

}
