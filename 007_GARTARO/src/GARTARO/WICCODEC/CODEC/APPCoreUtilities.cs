/*
 * Reports the companion files that travel with an image file, for COM callers. SimpleImage lists
 * every file a move of the image would touch, and their new paths. The image's own entry is
 * dropped and the rest is returned as paired arrays. Destination paths are filled in only when a
 * destination is given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

using GARTARO.COPE.Core;

namespace GARTARO.WICCODEC.CODEC
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("6E242D0F-6C71-452D-8481-4EB92A5740FA")]
    [ProgId("IxdeVik.MEDIAPROPREVIEW.APPCoreUtilities")]
    public class APPCoreUtilities : IAPPCoreUtilities
    {
        public void GetSideCars(string srcFile, string dstFile, out string[] sideCarSrcPaths, out string[] sideCarDestPaths)
        {
            Trace.WriteLine("GARTARO.WICCODEC.CODEC.APPCoreUtilities.GetSideCars called");

            ImageCoreBasedDecoder.StaticInitialization();

            Trace.WriteLine("srcFile: " + (srcFile ?? "null"));
            Trace.WriteLine("dstFile: " + (dstFile ?? "null"));

            // Both outputs start null, so a null source or a caught exception leaves them null
            // rather than unassigned.
            sideCarSrcPaths = null;
            sideCarDestPaths = null;

            if (srcFile == null)
                return;

            try
            {
                string[] filesCollection = new string[0];
                string[] newFilesCollection = new string[0];

                using (SimpleImage imageCore = new SimpleImage(srcFile, false, ProcessingEngine.PE1200, true))
                {
                    imageCore.GetFileMoveInfo(srcFile, dstFile, out filesCollection, out newFilesCollection);
                }

                Uri srcImageUri = new Uri(srcFile);
                // A blank or whitespace destination means listing only, and each destination entry
                // becomes an empty string.
                bool isMove = string.IsNullOrWhiteSpace(dstFile) == false;

                List<string> sideCarFiles = new List<string>();
                List<string> sideCarNewFiles = new List<string>();

                for (int fileIdx = 0; fileIdx < filesCollection.Length; ++fileIdx)
                {
                    // Any entry whose Uri differs from the source's counts as a sidecar; for files
                    // {a.jpg, a.xmp} with source a.jpg, only a.xmp is kept.
                    bool isSidecarFile = srcImageUri.Equals(new Uri(filesCollection[fileIdx])) == false;

                    if (isSidecarFile == false)
                        continue;

                    sideCarFiles.Add(filesCollection[fileIdx]);

                    // The new-path array is read at the same index, so the two arrays stay paired
                    // entry by entry.
                    if (isMove)
                        sideCarNewFiles.Add(newFilesCollection[fileIdx]);
                    else
                        sideCarNewFiles.Add("");
                }

                sideCarSrcPaths = sideCarFiles.ToArray();
                sideCarDestPaths = sideCarNewFiles.ToArray();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception getting sidecars: " + ex);
            }
        }
    }
}
