/*
 * Wraps the Windows color management API in mscms.dll to apply a chain of ICC profile files, each
 * with its own rendering intent, to GDI+ bitmaps in place or to single colors. The constructor
 * opens each profile by path, builds one multi-profile transform from them and closes the profile
 * handles again, keeping only the transform handle. TransformBitmap and TransformColor both pass
 * that handle to TranslateBitmapBits and return false when no handle was created.
 * ReleaseUnmanagedResources deletes the handle and sets it to zero, which makes later transform
 * calls return false.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ALLATO.Common.ColorProfiles;
using ALLATO.Framework;

namespace ALLATO.Common
{
    public class ColorTransformHelper : Disposable
    {
        [DllImport("mscms.dll")]
        private static extern IntPtr OpenColorProfile(ref PROFILE pProfile, ProfileAccess dwDesiredAccess, ProfileFileShare dwShareMode, ProfileCreationMode dwCreationMode);

        [DllImport("mscms.dll")]
        static extern bool CloseColorProfile(IntPtr phProfile);

        [DllImport("mscms.dll")]
#pragma warning disable S2368 // Public methods should not use multidimentional arrays
        static extern IntPtr CreateMultiProfileTransform(IntPtr[] pahProfiles, uint nProfiles, WCSIntent[] padwIntent, uint nIntents, ColorTransformMode dwFlags, uint indexPreferredCMM);
#pragma warning restore S2368 // Public methods should not use multidimentional arrays

        [DllImport("mscms.dll")]
        static extern bool DeleteColorTransform(IntPtr hColorTransform);

        /// <summary>
        /// SetLastError is set so that Marshal.GetLastWin32Error can read the error code after this
        /// call fails.
        /// </summary>
        [DllImport("mscms.dll", SetLastError = true)]
        static extern bool TranslateBitmapBits(IntPtr pTransform, // HPTRANSFORM
            IntPtr inBuffer, // LPVOID
            BMFORMAT inFormat, // BMFORMAT
            uint width, // DWORD - used for finding end of row
            uint height, // DWORD
            uint stride, // DWORD
            [Out]IntPtr outBuffer, // LPVOID
            BMFORMAT outFormat, // BMFORMAT
            uint outStride, // DWORD
            IntPtr pfCallback, // PBMCALLBACKFN - use null
            int CallBackParam);

        /// <summary>
        /// Holds the array passed to the constructor; the transform built from it is fixed at
        /// construction and does not follow later changes to the entries.
        /// </summary>
        public readonly ProfileAndIntent[] ProfileChain;

        /// <summary>
        /// Zero when creation failed or after release; both transform methods check it before
        /// calling the API.
        /// </summary>
        private IntPtr m_transformHandle;

        /// <summary>
        /// A chain that cannot be turned into a transform still yields an object, just one whose
        /// transform methods return false.
        /// </summary>
        public ColorTransformHelper(ColorTransformHelper.ProfileAndIntent[] argProfileChain, bool argFastAndLowQuality)
        {
            this.m_transformHandle = CreateTransformHandle(argProfileChain, argFastAndLowQuality);
            this.ProfileChain = argProfileChain;
        }

        /// <summary>
        /// Any value outside the four known intents falls back to perceptual.
        /// </summary>
        private static WCSIntent MapIntentToWCS(RenderingIntentEnum argRenderingIntent)
        {
            WCSIntent res;
            switch (argRenderingIntent)
            {
                case RenderingIntentEnum.Perceptual:
                    res = WCSIntent.INTENT_PERCEPTUAL;
                    break;
                case RenderingIntentEnum.Relative:
                    res = WCSIntent.INTENT_RELATIVE_COLORIMETRIC;
                    break;
                case RenderingIntentEnum.Saturation:
                    res = WCSIntent.INTENT_SATURATION;
                    break;
                case RenderingIntentEnum.Absolute:
                    res = WCSIntent.INTENT_ABSOLUTE_COLORIMETRIC;
                    break;
                default:
                    res = WCSIntent.INTENT_PERCEPTUAL;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Pixel layout codes for TranslateBitmapBits; this class passes three of them.
        /// </summary>
        private enum BMFORMAT
        {
            BM_BGRTRIPLETS = 4,
            BM_RGBTRIPLETS = 2,
            BM_xRGBQUADS = 8,
            BM_565RGB = 1,
            BM_x555RGB = 0,
            BM_x555XYZ = 0x101,
            BM_x555Yxy = 0x102,
            BM_x555Lab = 0x103,
            BM_x555G3CH = 0x104,
            BM_XYZTRIPLETS = 0x201,
            BM_YxyTRIPLETS = 0x202,
            BM_LabTRIPLETS = 0x203,
            BM_G3CHTRIPLETS = 0x204,
            BM_5CHANNEL = 0x205,
            BM_6CHANNEL = 0x206,
            BM_7CHANNEL = 0x207,
            BM_8CHANNEL = 0x208,
            BM_GRAY = 0x209,

            BM_xBGRQUADS = 0x10,
            BM_xG3CHQUADS = 0x304,
            BM_KYMCQUADS = 0x305,
            BM_CMYKQUADS = 0x20,
            BM_10b_RGB = 9,

            BM_10b_XYZ = 0x401,
            BM_10b_Yxy = 0x402,
            BM_10b_Lab = 0x403,
            BM_10b_G3CH = 0x404,

            BM_NAMED_INDEX = 0x405,
            BM_16b_RGB = 10,
            BM_16b_XYZ = 0x501,
            BM_16b_Yxy = 0x502,
            BM_16b_Lab = 0x503,
            BM_16b_G3CH = 0x504,
            BM_16b_GRAY = 0x505,
        }

        /// <summary>
        /// Converts the bitmap's pixels in place and returns false when there is no transform, when
        /// the pixel format is not one of the four handled, or when the API call fails.
        /// </summary>
        public bool TransformBitmap(Bitmap argBitmap)
        {
            if (this.m_transformHandle == IntPtr.Zero)
            {
                return false;
            }

            // The whole image is locked read-write in its own pixel format, so the API reads and
            // writes the bitmap's real memory and stride.
            var bitmapData = argBitmap.LockBits(new Rectangle(0, 0, argBitmap.Width, argBitmap.Height),
                ImageLockMode.ReadWrite, argBitmap.PixelFormat);
            try
            {
                BMFORMAT format;
                // All three 32-bit formats map to the x quad layout, whose fourth byte is not
                // color data, so alpha and premultiplied values are not run through the profiles.
                switch (bitmapData.PixelFormat)
                {
                    case PixelFormat.Format32bppRgb:
                    case PixelFormat.Format32bppPArgb:
                    case PixelFormat.Format32bppArgb:
                        format = BMFORMAT.BM_xRGBQUADS;
                        break;

                    case PixelFormat.Format24bppRgb:
                        format = BMFORMAT.BM_RGBTRIPLETS;
                        break;

                    // Returning from inside the try still runs the finally, so the bitmap is
                    // unlocked on this path too.
                    default:
                        return false;
                }

                // Input and output are the same buffer with the same format and stride, which is
                // what makes the conversion in place.
                bool res = TranslateBitmapBits(this.m_transformHandle, bitmapData.Scan0, format, (uint)bitmapData.Width,
                    (uint)bitmapData.Height, (uint)bitmapData.Stride,
                    bitmapData.Scan0,
                    format, (uint)bitmapData.Stride, IntPtr.Zero, 0);
                // The last Win32 error has to be read right after the failing call, before another
                // interop call can overwrite it.
                if (!res)
                {
                    // ReSharper disable once UnusedVariable
                    var lastError = Marshal.GetLastWin32Error();
                }
                return res;
            }
            finally
            {
                // Runs on every exit, including the format rejection and a failed translation.
                argBitmap.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// argResult starts as the input, so on any false return the caller gets the color
        /// unchanged.
        /// </summary>
        public bool TransformColor(Color argInput, out Color argResult)
        {
            argResult = argInput;
            if (this.m_transformHandle == IntPtr.Zero)
            {
                return false;
            }

            // The struct lays its bytes out as R, G, B, which is the BGR triplet format (its RGB
            // triplets are blue first, as TransformBitmap passes GDI+ pixels), used for both sides.
            var format = BMFORMAT.BM_BGRTRIPLETS;

            var input = ThreeByteBGR.FromColor(argInput);
            ThreeByteBGR output = new ThreeByteBGR();

            // One three-byte pixel; the same value is used as the buffer size and as both strides
            // of a 1x1 image.
            var size = 3;
            var inputPtr = Marshal.AllocHGlobal(size);
            var outputPtr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(input, inputPtr, true);
                Marshal.StructureToPtr(output, outputPtr, true);

                // Width and height of 1 make the call translate exactly one pixel from inputPtr
                // into outputPtr.
                var res = TranslateBitmapBits(this.m_transformHandle, inputPtr, format, 1, 1, (uint)size, outputPtr, format, (uint)size, IntPtr.Zero, 0);
                if (!res)
                {
                    return false;
                }

                output = (ThreeByteBGR)Marshal.PtrToStructure(outputPtr, typeof(ThreeByteBGR));

                argResult = output.ToColor();
            }
            finally
            {
                // Both buffers are freed whether the translation succeeded or returned false.
                Marshal.DestroyStructure<ThreeByteBGR>(inputPtr);
                Marshal.DestroyStructure<ThreeByteBGR>(outputPtr);
                Marshal.FreeHGlobal(inputPtr);
                Marshal.FreeHGlobal(outputPtr);
            }
            return true;
        }

        /// <summary>
        /// A struct's default sequential layout puts the three byte fields one after another, so it
        /// marshals to exactly the three bytes allocated in TransformColor.
        /// </summary>
        private struct ThreeByteBGR
        {
            public byte R;
            public byte G;
            public byte B;

            public static ThreeByteBGR FromColor(Color c)
            {
                var res = new ThreeByteBGR
                {
                    B = c.B,
                    G = c.G,
                    R = c.R
                };
                return res;
            }

            public Color ToColor()
            {
                // Color.FromArgb with three arguments yields an opaque color, so the input's alpha
                // is not carried through.
                return Color.FromArgb(R, G, B);
            }
        }

        /// <summary>
        /// Opens one profile handle per chain entry, with a null path giving a zero handle, then
        /// builds the transform with the entry intents in the same order; a failed API call hands
        /// back its zero handle unchanged.
        /// </summary>
        private static IntPtr CreateTransformHandle(ProfileAndIntent[] profileChain, bool argFastAndLowQuality)
        {
            // An array of profile handles
            var argProfilesArray = Array.ConvertAll(profileChain, p =>
            {
                // A null path is not passed to OpenProfile, which reads the path's Length and
                // would throw on null.
                return p.Profile == null ? IntPtr.Zero : OpenProfile(p.Profile);
            });

            // The null check comes after every other path has been opened, so the finally below
            // closes those handles before the method returns zero.
            try
            { 
                // Is any of them null?
                if (Array.Exists(profileChain, p => p.Profile == null)) { return IntPtr.Zero; }

                // An array of color rendering intentions
                // One per profile
                var intentsArray = Array.ConvertAll(profileChain, p => MapIntentToWCS(p.Intent));

                // Conversion options
                // Proof mode when fast and low quality, otherwise normal mode
                var dwFlags = argFastAndLowQuality ? ColorTransformMode.ProofMode : ColorTransformMode.NormalMode;

                // When translating, we always want to have some form of color clipping
                dwFlags |= ColorTransformMode.UseRelativeColorimetric;

                // The transform
                var transform = CreateMultiProfileTransform(argProfilesArray, (uint)argProfilesArray.Length, intentsArray, (uint)intentsArray.Length, dwFlags, 0);
                // Zero from the API flows to m_transformHandle, so the transform methods then
                // return false.
                return transform;
            }
            finally
            {
                // Profile handles are closed on both the success and early-return paths; only the
                // transform handle is kept.
                foreach (var hProfile in argProfilesArray)
                {
                    if (hProfile != IntPtr.Zero)
                    {
                        CloseProfile(hProfile);
                    }
                }
            }
        }

        /// <summary>
        /// One value per chain entry is passed to CreateMultiProfileTransform, in the same order as
        /// the profiles.
        /// </summary>
        private enum WCSIntent : uint
        {
            INTENT_PERCEPTUAL = 0u,
            INTENT_RELATIVE_COLORIMETRIC = 1u,
            INTENT_SATURATION = 2u,
            INTENT_ABSOLUTE_COLORIMETRIC = 3u
        }

        /// <summary>
        /// Profile is a file path that must already exist; a null path makes the whole chain
        /// produce no transform.
        /// </summary>
        public struct ProfileAndIntent
        {
            public string Profile;
            public RenderingIntentEnum Intent;

            public ProfileAndIntent(string argProfile, RenderingIntentEnum argIntent)
            {
                this.Profile = argProfile;
                this.Intent = argIntent;
            }
        }

        /// <summary>
        /// File-name form of the profile descriptor: dwType says the data is a path, pProfileData
        /// holds it and cbDataSize its length.
        /// </summary>
        private struct PROFILE
        {
            public ProfileType dwType;
            public string pProfileData;
            public uint cbDataSize;
        }

        private enum ProfileType : uint
        {
            PROFILE_FILENAME = 0x00000001,
            PROFILE_MEMBUFFER = 0x00000002
        }

        private enum ProfileAccess : uint
        {
            PROFILE_READ = 0x00000001,
            PROFILE_READWRITE = 0x00000002
        }

        private enum ProfileFileShare
        {
            FILE_SHARE_READ = 0x00000001,
            FILE_SHARE_WRITE = 0x00000002
        }

        private enum ProfileCreationMode : uint
        {
            CREATE_NEW = 1,
            CREATE_ALWAYS = 2,
            OPEN_EXISTING = 3,
            OPEN_ALWAYS = 4,
            TRUNCATE_EXISTING = 5
        }

        /// <summary>
        /// Opens the profile file read-only, lets others read it too, and never creates a file when
        /// the path is missing.
        /// </summary>
        private static IntPtr OpenProfile(string argInputProfile)
        {
            PROFILE profile = new PROFILE
            {
                dwType = ProfileType.PROFILE_FILENAME,
                pProfileData = argInputProfile,
                cbDataSize = (uint)argInputProfile.Length
            };

            // Read access, share for reading, open only if it exists

            var res = OpenColorProfile(ref profile, ProfileAccess.PROFILE_READ, ProfileFileShare.FILE_SHARE_READ, ProfileCreationMode.OPEN_EXISTING);
            return res;
        }

        /// <summary>
        /// Skips zero handles, so it can be called on entries that never opened.
        /// </summary>
        private static void CloseProfile(IntPtr argHProfile)
        {
            if (argHProfile != IntPtr.Zero)
            {
                CloseColorProfile(argHProfile);
            }
        }

        /// <summary>
        /// The various modes for doing image transforms. Set what you need, using bitwise OR
        /// ColorTransformMode.ProofMode | ColorTransformMode.EnableGamutChecking
        /// </summary>
        [Flags]
        public enum ColorTransformMode : uint
        {
            /// <summary>
            /// CreateTransformHandle picks ProofMode or NormalMode and always ORs in
            /// UseRelativeColorimetric, for example normal mode gives 0x00000002 | 0x00020000 =
            /// 0x00020002.
            /// </summary>
            ProofMode = 0x00000001,
            NormalMode = 0x00000002,

            /// <summary>
            /// Best all round option
            /// </summary>
            BestMode = 0x00000003,
            EnableGamutChecking = 0x00010000,
            UseRelativeColorimetric = 0x00020000,
            FastTranslate = 0x00040000,
            PreserveBlack = 0x00100000,
            WCSAlways = 0x00200000
        }

        /// <summary>
        /// The handle is zeroed after deletion, so a second release does nothing and later
        /// transform calls return false.
        /// </summary>
        protected override void ReleaseUnmanagedResources()
        {
            if (this.m_transformHandle != IntPtr.Zero)
            {
                DeleteColorTransform(this.m_transformHandle);
                this.m_transformHandle = IntPtr.Zero;
            }
        }
    }
}
