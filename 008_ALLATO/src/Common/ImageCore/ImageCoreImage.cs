/*
 * Wraps a native engine image opened from a file path or a stream and exposes the engine's queries
 * on it: capability flags, proxy dimensions, XMP metadata, white-balance conversions, LCC matching
 * and info blocks. Create first waits up to about 15 seconds for the file to become readable. Both
 * factories return null rather than throw when the engine gives an invalid handle. Each wrapper
 * adds 20 MiB of GC memory pressure when built and removes it in the finalizer, the only place in
 * this class where the handle is released. ReadInfoBlock fetches a block as one string, and
 * EnumerateInfoBlock lazily parses it into typed name/value entries.
 */
using ALLATO.Framework;
using ALLATO.Common;
using ALLATO.FileSystem;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using File = System.IO.File;
using System.Reflection;
using System.Threading;

namespace ALLATO.Common.ImageCore
{
    [Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public sealed class ImageCoreImage : ALLATO.ImageCoreWrapper.ImageCore.IImageCoreImage, ALLATO.ImageCoreWrapper.ImageCore.IInfoBlockReader
    {
        #region Private
        /// <summary>
        /// Ends each NAME = value record in an info block string.
        /// </summary>
        private const char InfoBlockSeparator = '\r';
        /// <summary>
        /// Marks a line break inside a value; parsing replaces it with Environment.NewLine.
        /// </summary>
        private const String InfoBlockLineSeparator = "\n";

        private readonly ImgCore.ImageCoreImageHandle m_handle;
        private bool m_hasMemoryPressure = false;
        /// <summary>
        /// 20 MiB (20 * 1024 * 1024) is reported to the GC per open image, so the collector weighs
        /// the native memory behind the small wrapper.
        /// </summary>
        private const long c_memoryPressure = 20971520;

        private ImageCoreImage(ImgCore.ImageCoreImageHandle handle)
        {
            m_handle = handle;
            if (handle.IsInvalid)
            {
                throw new ArgumentException("Could not open image", "path");
            }
            // Added only after the handle check passes, and m_hasMemoryPressure lets the finalizer
            // remove it exactly once.
            GC.AddMemoryPressure(c_memoryPressure);
            m_hasMemoryPressure = true;
        }

        /// <summary>
        /// Try to open the file or file to see if it can be opened, if fails, pause thread for 1 sec in hope for it to appear
        /// Do this up to 15 times / 15 seconds.
        /// </summary>
        private static bool WaitUntilFileCanBeOpened(string path)
        {
            // try to open-close file to see if it is ready for us within 15 second otherwise continue to prevent hang
            if (File.Exists(path))
            {
                // A file that does not exist skips the loop and returns false at once; otherwise
                // the first successful open returns true.
                for (var q = 0; q < 15; q++)
                {
                    try
                    {
                        using (File.OpenRead(path))
                        {
                            return true;
                        }
                    }
                    catch
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            return false;
        }
        #endregion

        #region Public

        public static ImageCoreImage Create(String argPath, String argProxyPath)
        {
            // leave it here even WPF,multithread invoke will open handle one more time.
            WaitUntilFileCanBeOpened(argPath);
            Log.LogLine(Log.TraceLevel.Trace, Log.TraceTag.Undefined, "ICIF_Create: " + argPath);
            // The engine is asked to open the file whether or not the wait succeeded; an invalid
            // handle becomes a null return.
            var handle = ImgCore.ImgCoreDll.ICIF_Create(argPath, argProxyPath);
            return handle.IsInvalid ? null : new ImageCoreImage(handle);
        }

        public static ImageCoreImage CreateFromStream(IFileInfoWrapperForIStream fakeStream)
        {
            // fakeStream.Length is cast to uint for the engine; an invalid handle again yields
            // null.
            var handle = ImgCore.ImgCoreDll.ICIF_CreateStream(fakeStream.FileSystemPath, fakeStream.Stream, 0, (uint)fakeStream.Length);
            return handle.IsInvalid ? null : new ImageCoreImage(handle);
        }

        public ImgCore.ImageCoreImageHandle Handle => m_handle;

        public static bool CanHandle(String argPath)
        {
            UInt32 dummyFileClassification;
            // Convenience overload that discards the classification.
            return CanHandle(argPath, out dummyFileClassification);
        }

        public static bool CanHandle(string argPath, out UInt32 argFileClassification)
        {
            var retval = ImgCore.ImgCoreDll.ICIF_CanHandle(argPath, out argFileClassification);
            return ImgCore.IC_Result.resOK == retval;
        }

        public Size GetProxyDimensions(String argProxyFileName)
        {
            int width;
            int height;
            // Any engine failure, or zero or Int32.MaxValue in either dimension, counts as unknown
            // and gives Size.Empty.
            return ((ImgCore.IC_Result)ImgCore.ImgCoreDll.IC_GetProxyDimensions(m_handle, argProxyFileName, out width, out height) != ImgCore.IC_Result.resOK || width == 0 || height == 0 || width == Int32.MaxValue || height == Int32.MaxValue)
              ? Size.Empty
              : new Size(width, height);
        }

        public void SetFileName(String fullPathFileName, string fullPathProxyFileName)
        {
            // Null arguments are logged and ignored without calling the engine.
            if (fullPathFileName == null || fullPathProxyFileName == null)
            {
                var message = String.Format("ImageCoreImage.SetFileName was called with fullPathFileName={0} and fullPathProxyFileName={1}", fullPathFileName ?? "null", fullPathProxyFileName ?? "null");
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Exceptions, message);
                return;
            }

            ImgCore.ImgCoreDll.ICIF_SetFileName(m_handle, fullPathFileName, fullPathProxyFileName);
        }

        public IEnumerable<InfoBlockEntry> ReadInfoBlock(ImgCore.IC_InfoBlockType type, ProcessingEngine engine)
        {
            var handle = Handle;
            if (handle == null)
            {
                return EmptyInfoBlock;
            }

            // The engine is passed as its int value together with the block type; the whole block
            // comes back as one string.
            var contents = ImgCore.ImgCoreDll.IC_GetInfoBlockTransitional(handle, (int)engine, type);
            //CO5 slits Digital internally between jpg and TIFF hence it might return Image Metadata since that holds the NEFFlags that CO5 can return
            //CO8 will hence not pick that up as a jpeg but return nothing.
            // There is no point iterating over nothing hence we return an empty Enumerable.
            if (String.IsNullOrEmpty(contents))
            {
                // An empty block gives an empty sequence when the engine is BriviVel10 or the
                // type is infbMetaData. Otherwise it gives null, so callers of other combinations
                // must handle null.
                return (engine != ProcessingEngine.BriviVel10 && type != ImgCore.IC_InfoBlockType.infbMetaData) ? null : EmptyInfoBlock;
            }
            // Parsing is lazy, so entries are produced only as the caller enumerates.
            return EnumerateInfoBlock(contents);
        }

        /// <summary>
        /// Reads the metadata in XMP format
        /// </summary>
        /// <returns></returns>
        public string GetMetadataInXMPFormat()
        {
            var handle = Handle;
            if (handle == null)
            {
                return string.Empty;
            }
            try
            {
                // Any exception from the native call is swallowed and reported as an empty string,
                // the same as having no handle.
                return ImgCore.ImgCoreDll.IC_GetXMPBlock(handle);
            }
            catch { }
            return string.Empty;
        }

        public static IEnumerable<InfoBlockEntry> EnumerateInfoBlock(String blockContents)
        {
            // entry is a struct, so each yield return hands out a copy, and later changes do not
            // affect entries already returned.
            var entry = new InfoBlockEntry();
            // Records look like NAME = value ending in '\r'. For "IB_I_X = 5\r", '=' is at 7, so
            // v1 = 9, the name is the first 9 - 0 - 3 = 6 characters "IB_I_X", and the value runs
            // from 9 up to the '\r' at 10, giving "5".
            int p1 = 0, p2 = blockContents.IndexOf(ImageCoreImage.InfoBlockSeparator);
            // Stops when no further '\r' is found, so text after the last separator is not
            // returned; a separator at index 0 also ends the loop.
            while (p2 > 0)
            {
                int v1 = blockContents.IndexOf("=", p1, StringComparison.Ordinal) + 2, v2 = p2 - v1;

                string blockName = blockContents.Substring(p1, v1 - p1 - 3);
                // For example, "IB_F_EXPOSURE_2_LALAYER" loses "_LALAYER" (8 characters), then the
                // text after the last '_' gives index 2 and the name becomes "IB_F_EXPOSURE".
                if (blockName.EndsWith("_LALAYER"))
                {
                    blockName = blockName.Substring(0, blockName.Length - 8);

                    // extract the index
                    int li_ = blockName.LastIndexOf('_');
                    if (li_ != -1 && li_ + 1 < blockName.Length)
                    {
                        int indexTmp;
                        if (Int32.TryParse(blockName.Substring(li_ + 1), out indexTmp))
                        {
                            entry.LocalAdjustmentsLayerIndex = indexTmp;
                        }
                        blockName = blockName.Substring(0, li_);
                    }
                }
                else
                {
                    // Entries without the suffix get -1, the InvalidLayerIndex value.
                    entry.LocalAdjustmentsLayerIndex = -1;
                }
                // Interning lets repeated names share one string instance instead of one per
                // entry.
                entry.BlockName = String.Intern(blockName);

                String blockValue = blockContents.Substring(v1, v2);
                blockValue = blockValue.Replace(InfoBlockLineSeparator, Environment.NewLine);
                entry.BlockValue = blockValue;
                var valueType = InfoBlockEntry.EntryType.Unknown;
                // The type comes from the fourth character, which in names like IB_S_IMAGE_SCENE
                // is the letter after "IB_"; any other letter leaves Unknown.
                switch (entry.BlockName[3])
                {
                    case 'I':
                        valueType = InfoBlockEntry.EntryType.Int;
                        break;
                    case 'S':
                        valueType = InfoBlockEntry.EntryType.String;
                        // These multi-value string fields are marked as lists; the check runs on
                        // the name after any layer suffix has been removed.
                        if (entry.BlockName == "IB_S_CONTENT_KEYWORDS" ||
                            entry.BlockName == "IB_S_CONTENT_SUPPLEMENTALCATEGORIES" ||
                            entry.BlockName == "IB_S_IMAGE_SCENE" ||
                            entry.BlockName == "IB_S_CONTENT_SUBJECTCODE" ||
                            entry.BlockName == "IB_S_IMAGE_PEOPLE" ||
                            entry.BlockName == "IB_S_GETTY_PERSONALITY")
                        {
                            valueType = InfoBlockEntry.EntryType.StringList;
                        }
                        break;
                    case 'F':
                        valueType = InfoBlockEntry.EntryType.Float;
                        break;
                    case 'B':
                        valueType = InfoBlockEntry.EntryType.Boolean;
                        break;
                }

                entry.BlockValueType = valueType;
                yield return entry;
                // The next record starts just after this '\r'.
                p1 = p2 + 1;
                p2 = blockContents.IndexOf(ImageCoreImage.InfoBlockSeparator, p2 + 1);
            }
        }

        [System.Diagnostics.DebuggerDisplay("InfoBlockEntry, {BlockName};{BlockValue}")]
        public struct InfoBlockEntry
        {
            public const int InvalidLayerIndex = -1;

            public String BlockName;
            public String BlockValue;
            public EntryType BlockValueType;
            public int LocalAdjustmentsLayerIndex;

            public enum EntryType
            {
                Boolean,
                Int,
                Float,
                String,
                StringList,
                Unknown
            }
        }

        /// <summary>
        /// One shared empty result, so no new array is made for each empty block.
        /// </summary>
        private static readonly InfoBlockEntry[] EmptyInfoBlock = new InfoBlockEntry[0];

        public bool IsDSLRImage => ImgCore.ImgCoreDll.ICIF_IsFromDSLR(m_handle);

        public bool IsMovie => ImgCore.ImgCoreDll.ICIF_IsMovie(m_handle);

        public bool CanEIP()
        {
            return ImgCore.ImgCoreDll.ICIF_CanEIP(m_handle);
        }

        public static FilteredFileTypes ProcessFileType(string valueofInfoblockEntry)
        {
            // Null and any unlisted string, including other letter casing, map to Raw.
            if (valueofInfoblockEntry == null) return FilteredFileTypes.Raw;
            switch (valueofInfoblockEntry)
            {
                case "JPEG":
                    return FilteredFileTypes.Jpeg;
                case "TIFF":
                    return FilteredFileTypes.Tiff;
                case "PNG":
                    return FilteredFileTypes.Png;
            }
            return FilteredFileTypes.Raw;
        }

        public bool IsProcessedFile => ImgCore.ImgCoreDll.ICIF_IsProcessed(Handle);

        public void ConvertRedGreenBlueToTemperatureAndTint(float red, float green, float blue, out float kelvin, out float tint)
        {
            // The product is zero when any channel is zero; this is only logged, and the engine is
            // still called with the same values.
            if (red*green*blue == 0f)
            {
                var message = String.Format("Warning: Failed to translate RGB({0},{1},{2}) to kelvin and tint", red, green, blue);
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Exceptions, message);
            }
            ImgCore.ImgCoreDll.IC_RGBToKelvinTint(m_handle, red, green, blue, out kelvin, out tint);
        }

        public void ConvertTemperatureAndTintToRedGreenBlue(float kelvin, float tint, out float red, out float green, out float blue)
        {
            ImgCore.ImgCoreDll.IC_KelvinTintToRGB(m_handle, kelvin, tint, out red, out green, out blue);
            // Checked after the call: a zero channel in the engine's output is logged, and the
            // outputs are returned unchanged.
            if (red * green * blue == 0f)
            {
                var message = String.Format("Warning: Failed to translate kelvin({0}) and tint({1}) to RGB", kelvin, tint);
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Exceptions, message);
            }
        }
        #endregion

        /// <summary>
        /// There is no Dispose, so the native handle and the memory pressure are released only when
        /// the GC finalizes the wrapper.
        /// </summary>
        ~ImageCoreImage()
        {
            if (m_handle != null && !m_handle.IsInvalid)
            {
                if (m_hasMemoryPressure)
                {
                    GC.RemoveMemoryPressure(c_memoryPressure);
                    m_hasMemoryPressure = false;
                }

                m_handle.Dispose();
            }
        }

        public bool CanReceiveLCC => ImgCore.ImgCoreDll.ICIF_CanReceiveLCC(m_handle);

        public bool CanApplyChromaticAberration => ImgCore.ImgCoreDll.ICIF_CanApplyChromaticAberration(m_handle);

        public bool CanAnalyzeChromaticAberration => ImgCore.ImgCoreDll.ICIF_CanAnalyseChromaticAberration(m_handle);

        public bool IsCompatibleLCC(ImgCore.SafeLCCSideCarHandle argHandle)
        {
            // An invalid sidecar handle is rejected before the engine is called.
            if (argHandle.IsInvalid) return false;
            //gets # of channels if compatible.  If not, has value of 0.
            if (ImgCore.ImgCoreDll.IC_MatchLCC(m_handle, argHandle) <= 0) return false;
            return true;
        }
    }
}
