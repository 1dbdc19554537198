using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using GARTARO.COPE.Core;
using WIC;

namespace GARTARO.WICCODEC.CODEC
{
    [Guid("1FF2C71A-5BDB-4AC0-83AC-70B6C09B202E")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("IxdeVik.WIC.CODEC")]
    public class WICBitmapDecoder : NativeMethods.IWICBitmapDecoder, IDisposable
    {
        private IDecoder mDecoder;
        private IStream mStream;

        public static readonly Guid sContainerFormat = NativeMethods.CLSID_TiffContainer;
        /// <summary>
        /// Extensions this codec claims; the file patterns below map stream contents onto the same
        /// names.
        /// </summary>
        static readonly string[] sExtensions = new string[] { "EIP", "IIQ", "TIF", "MOS" };

        /// <summary>
        /// Each entry pairs a byte pattern at a fixed offset with the extension handed to the
        /// decoder; a null byte matches any value. Entries are tried in order and the first match
        /// wins, so the broad "PK" check at offset 0 sits first.
        /// </summary>
        static readonly Tuple<WICRegistrationHelper.FilePattern, string>[] sFilePatterns = // MUST CONTAIN BEGININGS OF ALL FILE PATTERNS TO MATCH
        {
            new Tuple<WICRegistrationHelper.FilePattern, string>(new WICRegistrationHelper.FilePattern(0, new byte?[]{ 0x50, 0x4b }), "EIP"),
            new Tuple<WICRegistrationHelper.FilePattern, string>(new WICRegistrationHelper.FilePattern(8, new byte?[]{ 0x49, 0x49, 0x49, 0x49, null, 0x77, 0x61, 0x52 }), "IIQ"),
            new Tuple<WICRegistrationHelper.FilePattern, string>(new WICRegistrationHelper.FilePattern(8, new byte?[]{ 0x4d, 0x4d, 0x4d, 0x4d, 0x52, 0x61, 0x77, null }), "IIQ"),
            new Tuple<WICRegistrationHelper.FilePattern, string>(new WICRegistrationHelper.FilePattern(0, new byte?[]{ 0x4d, 0x4d, 0x00, 0x2a }), "MOS"),
            new Tuple<WICRegistrationHelper.FilePattern, string>(new WICRegistrationHelper.FilePattern(0, new byte?[]{ 0x49, 0x49, 0x2a, 0x00 }), "MOS")
        };

        /// <summary>
        /// Built once on first trace, so the assembly location lookup is not repeated for every
        /// message.
        /// </summary>
        private static readonly Lazy<string> TraceMessageHeader = new Lazy<string>(GenerateTraceMessageHeader);

        /// <summary>
        /// Returns a string describing the native platform (32-bit or 64-bit)
        /// and the loaded codec location.
        /// </summary>
        /// <returns>A string describing the native platform (32-bit or 64-bit) and the loaded codec location</returns>
        private static string GenerateTraceMessageHeader()
        {
            var bits = IntPtr.Size > 4 ? "64bit" : "32bit";

            var location = typeof(WICBitmapDecoder).Assembly.Location;

            return $"IXDEVIK WICBitmapDecoder {location} - {bits} 0702: ";
        }

        private static void DebugPrint(string s)
        {
            System.Diagnostics.Trace.WriteLine(TraceMessageHeader.Value + s);
        }


        /// <summary>
        /// Registration only writes trace lines; the COM class itself is registered by the regasm
        /// or regsvr machinery that calls this.
        /// </summary>
        [System.Runtime.InteropServices.ComRegisterFunction]
        static void Register(Type registerType)
        {
            string extensions = Path.GetDirectoryName(typeof(WICBitmapDecoder).Assembly.Location);
            DebugPrint("Register managed: " + registerType.GUID.ToString() + " at " + extensions);
            DebugPrint("Doing nothing");
            DebugPrint("managed registration completed");
        }

        [ComUnregisterFunction]
        static void Unregister(string guid)
        {
            DebugPrint("managed UnRegister");
            DebugPrint("Doing nothing");
            DebugPrint("managed UnRegister - done");
        }

        public void GetContainerFormat(out Guid pguidContainerFormat)
        {
            DebugPrint("GetContainerFormat");
            pguidContainerFormat = this.mDecoder.GetContainerFormat();
        }


        public void GetDecoderInfo(out IWICBitmapDecoderInfo ppIDecoderInfo)
        {
            DebugPrint("GetDecoderInfo");
            ppIDecoderInfo = null;
        }

        /// <summary>
        /// Always reports exactly one frame, whatever index GetFrame is later asked for.
        /// </summary>
        public void GetFrameCount(out uint pCount)
        {
            DebugPrint("GetFrameCount");
            pCount = 1;  // now I'm going to assume there is always a thumbnail
        }


        /// <summary>
        /// ppIBitmapFrame is set to null before the check so the out value is defined when the
        /// throw happens.
        /// </summary>
        public void GetFrame(uint index, out NativeMethods.IWICBitmapFrameDecode ppIBitmapFrame)
        {
            DebugPrint("GetFrame");
            ppIBitmapFrame = null;
            ThrowIfDecoderIsntCreated();
            ppIBitmapFrame = new WICBitmapFrameDecoder(mDecoder, index);
        }


        public void CopyPalette(IWICPalette pIPalette)
        {
            DebugPrint("CopyPalette");
            DebugPrint("Throwing");
            throw new COMException("Not implemented", unchecked((int)0x80004001));
        }

        public void GetColorContexts(uint cCount, IntPtr/*IWICColorContext[]*/ ppIColorContexts, out uint pcActualCount)
        {
            DebugPrint("GetColorContexts");
            ThrowIfDecoderIsntCreated();
            pcActualCount = WICBitmapFrameDecoder.ColorContextCreator(this.mDecoder, cCount, ppIColorContexts);
        }

        public void GetMetadataQueryReader(out IWICMetadataQueryReader ppIMetadataQueryReader)
        {
            DebugPrint("GetMetadataQueryReader");
            DebugPrint("Throwing");
            throw new COMException("Not implemented", unchecked((int)0x80004001));
        }

        public void GetPreview(out NativeMethods.IWICBitmapSource ppIBitmapSource)
        {
            DebugPrint("GetPreview");


            // Decoders that handle their own colour contexts also supply their own preview, so no
            // frame is created for them; this branch runs before the null check because a null
            // decoder never matches the type test.
            if (this.mDecoder is IDecoderWithDirectColorContexts decoderWithDirectColorContexts)
            {
                decoderWithDirectColorContexts.GetPreview(out ppIBitmapSource);
                return;
            }

            this.ThrowIfDecoderIsntCreated();
            // Falls back to the preview of frame 0, which the frame decoder treats as the
            // thumbnail variant.
            this.GetFrame(0, out var bitmapFrame);
            ((WICBitmapFrameDecoder)bitmapFrame).GetPreview(out ppIBitmapSource);

        }


        public void GetThumbnail(out NativeMethods.IWICBitmapSource ppIThumbnail)
        {
            DebugPrint("GetThumbnail");
            ThrowIfDecoderIsntCreated();

            // Here the null check comes first, so a failed Initialize throws E_FAIL instead of
            // producing a null thumbnail.
            if (this.mDecoder is IDecoderWithDirectColorContexts decoderWithDirectColorProfiles)
            {
                decoderWithDirectColorProfiles.GetThumbnail(out ppIThumbnail);
                return;
            }

            // Otherwise use the thumbnail of the first frame.
            this.GetFrame(0, out var nmbitmapFrame);
            nmbitmapFrame.GetThumbnail(out ppIThumbnail);
        }

        /// <summary>
        /// Returns an empty string when no pattern matches; the decoder is still created with that
        /// value.
        /// </summary>
        private string GetExtension(IStream stream)
        {
            foreach (var filePattern in sFilePatterns)
            {
                if (filePattern.Item1.StreamMatchesPattern(stream))
                    return filePattern.Item2;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reports whether this codec can open the stream by building a throwaway decoder. Returns
        /// 0 on a null stream, and a failed decoder throws E_FAIL out of the try so pdwCapability
        /// stays 0.
        /// </summary>
        public void QueryCapability(IStream pIStream, out uint pdwCapability)
        {
            //QueryInterface and Release are calls that should NOT affect refcount according to COM rules.
            //However they do :(
            //For Microsoft's support, the refcount is reported as plus 1 both before and after calling AddRef(), which is what we'd expect
            //For IC's support, the refcount is reported as plus 3 both before and after calling AddRef(), which is unexpected
            int refCount = Marshal.Release(Marshal.GetIUnknownForObject(pIStream));
            DebugPrint("QueryCapability - refcount before: " + refCount.ToString());

            pdwCapability = 0; // default and when return codes are not 0K
            if (pIStream == null)
                return;

            try
            {
                using (var decoder = this.CreateDecoder(pIStream, WICDecodeOptions.WICDecodeMetadataCacheOnDemand))
                {
                    if (decoder == null)
                    {
                        ThrowIfDecoderIsntCreated();
                    }
                }
                // Same encoder, can decode all images, can enumerate metadata and can decode thumbnails
                pdwCapability = 27;
            }
            finally
            {
                //QueryInterface does not increase refcount, but for some reason WIC does??
                refCount = Marshal.Release(Marshal.GetIUnknownForObject(pIStream));
                DebugPrint("QueryCapability - refcount after: " + refCount.ToString());

                //pIStream (if it is a RCW) need some help to be released correctly
                if (Marshal.IsComObject(pIStream)) //if it is an RCW this will return true, not for IM based efforts
                    Marshal.FinalReleaseComObject(pIStream);
            }
        }



        /// <summary>
        /// This is the entrypoint through which all images loading from the consumer of the decoder should go.
        /// </summary>
        /// <param name="pIStream">The image stream</param>
        /// <param name="cacheOptions">Image decoder options</param>
        public void Initialize
        (
            IStream pIStream,
            WICDecodeOptions cacheOptions
        )
        {
            // A null stream combined with this exact option value is a private signal to tear the
            // decoder down instead of opening a file.
            if (pIStream == null && cacheOptions == (WICDecodeOptions)0x7D1EDEAD)
            {
                this.Dispose();
                return;
            }

            //Hold on to a reference to the stream in the decoder - in contrary to WIC Microsoft are fond of letting go of the stream
            this.mStream = pIStream;

            //QueryInterface and Release are calls that should NOT affect refcount according to COM rules.
            //However they do:(
            //For Microsoft's support, the refcount is reported as plus 1 both before and after calling AddRef(), which is what we'd expect
            //For IC's support, the refcount is reported as plus 3 both before and after calling AddRef(), which is unexpected
            var refCount = Marshal.Release(Marshal.GetIUnknownForObject(pIStream));
            DebugPrint("BitmapDecoder Initialize - refcount before: " + refCount.ToString());

            //Rewind the stream
            IStreamHelpers.Seek(pIStream, 0, SeekOrigin.Begin);

            //Debug Helper
            var directory = Path.GetDirectoryName(typeof(WICBitmapDecoder).Assembly.Location);
            DebugPrint("Initialize: " + directory);

            // Stays null if no decoder accepts the stream; the throw at the end then reports
            // E_FAIL, after the stream reference and trace lines are done.
            this.mDecoder = this.CreateDecoder(pIStream, cacheOptions);

            //QueryInterface does not increase refcount, but for some reason WIC does??
            refCount = Marshal.Release(Marshal.GetIUnknownForObject(pIStream));
            DebugPrint("Initialize - refcount after: " + refCount.ToString());

            ThrowIfDecoderIsntCreated();
        }

        private void ThrowIfDecoderIsntCreated()
        {
            if (this.mDecoder == null)
            {
                throw new COMException("Invalid Image format", unchecked((int)NativeMethods.HRESULTS.E_FAIL));
            }
        }

        private IDecoder CreateDecoder(
            IStream pIStream,
            WICDecodeOptions cacheOptions)
        {
            var decoder = CreateICDecoder(pIStream);

            // The system decoders are only tried when the setting allows it and only after this
            // codec's own decoder has rejected the stream.
            if (CodecSettings.HandleJPGAndTiff && decoder == null)
            {
                decoder = CreateMicrosoftDecoder(pIStream, cacheOptions);
            }

            return decoder;
        }

        IDecoder CreateMicrosoftDecoder(IStream pIStream, WICDecodeOptions cacheOptions)
        {
            // The position is saved and restored in finally, so a failed attempt leaves the stream
            // where the next attempt expects it. Any constructor exception counts as "cannot
            // decode" and gives null.
            long seekFrom = IStreamHelpers.Seek(pIStream, 0, SeekOrigin.Current);
            try
            {
                return new MicrosoftDecoder(pIStream, cacheOptions);
            }
            catch
            {
            }
            finally
            {
                IStreamHelpers.Seek(pIStream, seekFrom, SeekOrigin.Begin);
            }

            return null;
        }

        IDecoder CreateICDecoder(IStream pIStream)
        {
            long seekFrom = IStreamHelpers.Seek(pIStream, 0, SeekOrigin.Current);
            try
            {
                return new ImageCoreBasedDecoder(
                    pIStream,
                    GetExtension(pIStream));
            }
            catch
            {
            }
            finally
            {
                IStreamHelpers.Seek(pIStream, seekFrom, SeekOrigin.Begin);
            }

            return null;
        }

        public void Dispose()
        {
            // This, as well as pretty much everything around IDecoder is a little bit dodgy.
            // The documentation and the idea is that one of several IWICBitmapDecoders are used.
            // But when you call QueryCapability WIC does not call here.
            // Instead it calls IWICComponentFactory::CreateDecoderFromStream. Which doesn't
            // even seem to increase the reference count on this object.
            // Which is the only way Dispose would actually make sense.


            DebugPrint("Dispose Called In WIC!");
            // The stream is released only when it is a runtime wrapper; pointers that do not come
            // from COM have nothing to release here.
            if (this.mStream != null && Marshal.IsComObject(this.mStream))
            {
                Marshal.FinalReleaseComObject(this.mStream);
            }

            if (this.mDecoder != null)
            {
                if (this.mDecoder != null)
                {
                    try
                    {
                        // Exceptions while disposing the decoder are swallowed so the field is
                        // still cleared and Dispose can be called again.
                        this.mDecoder.Dispose();
                    }
                    catch
                    {
                        //it turns out that the decoder isn't always null on exit, however when we do a regular decode and try to dispose it we'll blow up here
                    }
                }
                this.mDecoder = null;
            }
        }
    }
}
