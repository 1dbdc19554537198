using ALLATO.Core.ModelEntities.Persistency;
using GARTARO.ResharperAnnotations;
namespace ALLATO.Core.ModelEntities.Internals
{


    /// <summary>
    /// This class exists because we need the same code berhaviour in two codes in Database
    /// Normalizes side car and image name.
    /// </summary>
    static class PathNormalizer
    {
        /// <summary>
        /// Normalize the properties of an <paramref name="argImageData"/> and update
        /// a <paramref name="argSidecarPathIn"/> simoultaneously (out version is <paramref name="argSidecarPathOut"/>).
        /// </summary>
        /// <param name="argImageData"> object to adjust path of</param>
        /// <param name="argSidecarPathIn">path calculated as out version of this method</param>
        /// <param name="argSidecarPathOut">modified sidecar path to argSideCarPathIn</param>
        public static void NormalizeDatabaseImageData([CanBeNull] IDatabaseImageData argImageData, string argSidecarPathIn, out string argSidecarPathOut)
        {
            // The out value defaults to the input, so every early return hands the sidecar path
            // back unchanged.
            argSidecarPathOut = argSidecarPathIn;

            // Without a display path there is no folder to check files against.
            if (argImageData == null || argImageData.ImageCrossPlatformPath == null || argImageData.ImageCrossPlatformPath.DisplayPath == null)
            {
                return;
            }

            // Only names starting with a space are candidates for repair.
            if (!argImageData.ImageFileName.StartsWith(" "))
            {
                return;
            }            

            // If the file exists under its stored name, the spaces are real and the name is kept.
            if (System.IO.File.Exists(System.IO.Path.Combine(argImageData.ImageCrossPlatformPath.DisplayPath, argImageData.ImageFileName)))
            {
                return;
            }

            // Walk forward skipping leading spaces

            string imageFileName = argImageData.ImageFileName;
            string sideCarPath = argImageData.SideCarPath;

            // Strips every leading space, e.g. "  photo.jpg" becomes "photo.jpg".
            while (imageFileName?.StartsWith(" ") == true)
            {
                imageFileName = imageFileName.Substring(1);
            }

            if (imageFileName != null)
            {
                while (sideCarPath.Contains("/ "))
                {
                    sideCarPath = sideCarPath.Replace("/ ", "/");
                }
            }

            // A safety net
            if (System.IO.File.Exists(System.IO.Path.Combine(argImageData.ImageCrossPlatformPath.DisplayPath, imageFileName)))
            {
                // The image data is only rewritten when the trimmed name resolves to an existing
                // file.
                argImageData.SideCarPath = sideCarPath;
                argImageData.ImageFileName = imageFileName;
            }

            if (argSidecarPathIn != null)
            {
                // Drops the spaces after each slash, e.g. "a/  b.cos" becomes "a/b.cos". This runs
                // whether or not the image data above was rewritten.
                while (argSidecarPathOut.Contains("/ "))
                {
                    argSidecarPathOut = argSidecarPathOut.Replace("/ ", "/");
                }
            }
        }
    }
}
