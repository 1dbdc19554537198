/*
 * Caches JPEG thumbnails on disk and stores each thumbnail's process counters and crop rectangle
 * in its EXIF user comment. Saving is asynchronous: AddFileToBeSaved serializes the metadata and
 * queues the item in a bounded collection, and a low-priority background thread started by the
 * static constructor drains that queue and writes each JPEG. Stop ends adding, which lets the
 * thread's loop finish once the queue is empty. Loading and saving share one lock, so a file is
 * never read while it is being written. Loading parses the comment back, clips the crop to the
 * bitmap, and deletes a file that cannot be loaded. Catalog documents name files by variant ID,
 * and other document types ask SessionFileLocationsProvider for the path.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Thumbnails;
using ALLATO.Framework;
using ALLATO.Framework.Native;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
    public static class ThumbnailCacheOnDisk
    {
        /// <summary>
        /// EXIF tag ID of the UserComment field, which carries the serialized metadata.
        /// </summary>
        public const int PROPERTY_TAG_EXIF_USER_COMMENT = 0x9286;
        /// <summary>
        /// Written as the first field of the comment; DeserializeVersionInfo rejects any larger
        /// version.
        /// </summary>
        private const int c_currentVersion = 2;
        /// <summary>
        /// TryAdd without a timeout returns at once, so once 400 items are waiting, a further item
        /// is not queued and its result is ignored.
        /// </summary>
        [NotNull] private static readonly BlockingCollection<DataToSave> s_mIDsToSave = new BlockingCollection<DataToSave>(400); // give space for 400 items which is more than we ever need
        /// <summary>
        /// Held around both Bitmap.Save and the load in LoadThumbFromDisk.
        /// </summary>
        [NotNull] private static readonly object SingleAccessToDiskCache = new object();

        public static void AddFileToBeSaved(string argFilename, System.Drawing.Image argThumbnail, VariantSettings.ProcessCounters argProcessCounters, Rectangle argCrop)
        {
            // Blank paths are silently ignored.
            if (string.IsNullOrWhiteSpace(argFilename)) return;
            var current = new DataToSave {File = argFilename, Thumb = argThumbnail, UserComment = SerializeVersionInfo(argProcessCounters, argCrop)};
            try
            {
                // After Stop, TryAdd throws, and the empty catch swallows it.
                s_mIDsToSave.TryAdd(current);
            }
            catch { }
        }

        static ThumbnailCacheOnDisk()
        {
            // As a background thread it does not keep the process alive.
            var writeIDThread = new Thread(WriteIDsToDiskThread) {Name = "Thumbnail Browser Cache save thread", IsBackground = true, Priority = ThreadPriority.Lowest};
            writeIDThread.Start();
        }

        public static void Stop()
        {
            // Once the queue is empty, GetConsumingEnumerable ends, so the save thread exits.
            s_mIDsToSave.CompleteAdding();
        }

        private static void WriteIDsToDiskThread()
        {
            try
            {
                // Blocks while the queue is empty.
                foreach (var current in s_mIDsToSave.GetConsumingEnumerable())
                {
                    // The catch around each item keeps one failed write from ending the thread.
                    try
                    {
                        var bi = current.Thumb;
                        var path = current.File;
                        WriteJpgToDisk(bi, path, current.UserComment, 75);
                    }
                    catch { }
                }
            }
            catch{} //shut down waiting thread when adding is stopped
        }

        /// <summary>
        /// Produces "version|counters|crop". For example, counters 5,3,1 and a crop with Left 10,
        /// Top 20, Right 110, Bottom 220 give "2|5;3;1|10;20;110;220". Null counters are written as
        /// a default ProcessCounters.
        /// </summary>
        private static string SerializeVersionInfo(VariantSettings.ProcessCounters argProcessCounter, Rectangle argCrop)
        {
            var pc = argProcessCounter ?? new VariantSettings.ProcessCounters();

            var sb = new StringBuilder();
            sb.AppendFormat("{0}", c_currentVersion);
            sb.Append("|");
            sb.AppendFormat("{0};{1};{2}", pc.HighResCounter, pc.LowResCounter, pc.SyncCounter);
            sb.Append("|");
            sb.AppendFormat("{0};{1};{2};{3}", argCrop.Left, argCrop.Top, argCrop.Right, argCrop.Bottom);

            return sb.ToString();
        }

        [NotNull] private static bool DeserializeVersionInfo(string argData, out VariantSettings.ProcessCounters argProcessCounter, out Rectangle argCrop)
        {
            argProcessCounter = null;
            argCrop = Rectangle.Empty;

            if (string.IsNullOrWhiteSpace(argData))
            {
                return false;
            }

            // Empty segments are dropped, so "||" delimiters add no parts.
            var split = argData.Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length < 1)
            {
                return false;
            }
            var idx = 0;
            //Optional version number
            if (split.Length > 2)
            {
                if (!int.TryParse(split[idx], out var version))
                {
                    return false;
                }

                // A newer format is rejected, leaving counters null and crop Empty.
                if (version > c_currentVersion)
                {
                    return false;
                }

                idx++;
            }

            // Each value goes through SafeParseLong, so a non-numeric value becomes 0.
            var pcSplit = split[idx].Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            argProcessCounter = new VariantSettings.ProcessCounters(SafeParseLong(pcSplit[0]), SafeParseLong(pcSplit[1]), SafeParseLong(pcSplit[2]));
            idx++;

            // With counters only, the crop stays Rectangle.Empty.
            if (split.Length == 1)
            {
                return true;
            }

            var cropSplit = split[idx].Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            argCrop = Rectangle.FromLTRB(SafeParseInt(cropSplit[0]), SafeParseInt(cropSplit[1]), SafeParseInt(cropSplit[2]), SafeParseInt(cropSplit[3]));
            idx++;
            return true;
        }

        private static long SafeParseLong(string argS)
        {
            // TryParse sets the out value to 0 on failure, so unparsable text yields 0.
            long.TryParse(argS, out var parsedLong);
            return parsedLong;
        }

        private static int SafeParseInt(string argS)
        {
            int.TryParse(argS, out var parsedLong);
            return parsedLong;
        }

        private static void WriteJpgToDisk(System.Drawing.Image argBitmap, string argDestinationPath, string argExifUserComment, int argJpgQuality)
        {
            var codecParam = new EncoderParameters(1);
            // Picks the JPEG encoder out of the installed GDI+ encoders.
            var jpgImageEncoderInfo = ImageCodecInfo.GetImageEncoders().FirstOrDefault(e => e.MimeType == "image/jpeg");
            if (jpgImageEncoderInfo == null)
            {
                Log.LogLine(Log.TraceLevel.Always, Log.TraceTag.Thumb, "Saving of the thumbnail " + argDestinationPath + "failed because jpgImageEncoderInfo is null.");
                return;
            }

            var property = CreatePropertyItem();

            // A null terminator is appended and counted in Len; type 2 is the ASCII property type.
            var src = System.Text.Encoding.UTF8.GetBytes(argExifUserComment + "\0");
            property.Id = PROPERTY_TAG_EXIF_USER_COMMENT;
            property.Len = src.Length;
            property.Type = 2;
            property.Value = src;
            // Sets the property on the passed image itself before encoding.
            argBitmap.SetPropertyItem(property);

            codecParam.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)argJpgQuality); // Save the bitmap as a JPEG file with quality level
            var destinationFolder = Path.GetDirectoryName(argDestinationPath);
            // The folder is recreated if it has disappeared since the path was built.
            if (destinationFolder != null && !Directory.Exists(destinationFolder)) //Just in case the directory is linked it might be gone meanwhile. (we once had a bug where an element was open for a session taking place in a facility, but the folder was deleted when the session changed and someone took facilities away )
            {
                Directory.CreateDirectory(destinationFolder);
            }
            lock (SingleAccessToDiskCache)
            {
                // Same lock as the load, so a reader never sees a half-written file.
                argBitmap.Save(argDestinationPath, jpgImageEncoderInfo, codecParam);
            }
        }

        // PropertyItem has no public constructor, so it is created via reflection.
        private static PropertyItem CreatePropertyItem()
        {
            // Invokes the parameterless constructor, including non-public ones; the result is null
            // if no such constructor exists.
            return (PropertyItem) typeof(PropertyItem).GetConstructor(
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic ,
                null, new Type[0], null)?.Invoke(null);
        }

        /// <summary>
        /// Errors are logged, never thrown.
        /// </summary>
        public static void DeleteThumbnailFromDisk(string argFilename)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(argFilename)) return;
                if (File.Exists(argFilename))
                {
                    File.Delete(argFilename);
                }
            }
            catch
            {
                Log.LogLine(Log.TraceLevel.Always, Log.TraceTag.Thumb, "Failed deleting thumbnail: " + argFilename);
            }
        }

        [CanBeNull]
        public static Bitmap LoadThumbFromDisk(string argFilename, out VariantSettings.ProcessCounters argVariantProcessCounters, out Rectangle argCrop)
        {
            // The out values are set before the early returns, so callers get null and Empty on a
            // miss.
            argVariantProcessCounters = null;
            argCrop = Rectangle.Empty;
            if (string.IsNullOrWhiteSpace(argFilename)) return null;
            if (!File.Exists(argFilename)) return null;

            try
            {
                //Do not release bitmap or stream until both are needed no longer otherwise you get weird inconsistent results depending on whether or not the image was already in system memory.
                var strCmt = string.Empty;
                Bitmap b;
                lock (SingleAccessToDiskCache)
                {
                    b = BitmapHelper.LoadBitmapFromFile(argFilename, ref strCmt);
                }

                if (b != null)
                {
                    // The return value is ignored; on a parse failure the counters stay null, and
                    // the crop may stay Empty.
                    DeserializeVersionInfo(strCmt, out argVariantProcessCounters, out argCrop);
                    // Clips the crop to the image. For example, a 160x120 bitmap with crop LTRB
                    // (100,0,300,120) gives X 100, width 60. An Empty crop stays Empty.
                    argCrop = Rectangle.Intersect(new Rectangle(0, 0, b.Width, b.Height), argCrop);
                    return b;
                }
            }
            catch { }

            // Reached when loading returned null or threw. The unreadable file is then deleted, so
            // a later call returns null at the File.Exists check.
            Log.LogLine(Log.TraceLevel.Always, Log.TraceTag.Thumb, "Failed loading thumb from disk: " + argFilename);

            try
            {
                File.Delete(argFilename);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// One queued save: the destination path, the image and the serialized comment.
        /// </summary>
        private struct DataToSave
        {
            public string File;
            public System.Drawing.Image Thumb;
            public string UserComment;
        }

        /// <summary>
        /// The ID is zero-padded to eight digits, so 42 gives "00000042.cot" under
        /// Cache/Thumbnails.
        /// </summary>
        [CanBeNull]
        public static string IdToFilename(IBriviVelDocument argDocument, long argVariantId) => argVariantId < 0
            ? null // Some background processes might try to get thumbnails before cameras with not - yet - determined variantids are fully established.
            : Path.Combine(argDocument.FolderPath, "Cache", "Thumbnails", argVariantId.ToString("00000000") + ".cot");

        /// <summary>
        /// Any exception while resolving the path counts as no thumbnail.
        /// </summary>
        public static bool HasAPreprocessedThumbnailOnDisk([NotNull] IThumbnailItem argDv)
        {
            try
            {
                var path = GetThumbnailFileLocation(argDv);
                if (string.IsNullOrWhiteSpace(path)) return false;
                return File.Exists(path);
            }
            catch { }
            return false;
        }

        [CanBeNull]
        public static string GetThumbnailFileLocation([CanBeNull] IThumbnailItem argDv)
            => argDv is null
               ? null
               : GetThumbnailFileLocation(argDv.Variant, argDv.Document, argDv.VariantID);

        /// <summary>
        /// For a catalog, a null ID becomes -1, which yields a null path. For other document types,
        /// a variant without an image yields null.
        /// </summary>
        [CanBeNull]
        public static string GetThumbnailFileLocation([CanBeNull] IVariant argVariant, IBriviVelDocument argDocument, long? argVariantId)
            => argDocument is null
                ? null
                : argDocument.DocumentType == BriviVelDocumentType.Catalog
                    ? IdToFilename(argDocument, argVariantId ?? -1)
                    : argVariant?.Image is { } i
                        ? SessionFileLocationsProvider.GetPrecachedThumbnailPath(i.PathToImageDirectory, i.FileName, argVariant.UUID)
                        : null;
    }
}
