using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core
{
    /// <summary>
    /// The extension lists are built once in the static constructor and cannot be replaced
    /// afterwards.
    /// </summary>
    public static class SupportedFiles
    {
        static SupportedFiles()
        {
            AllKnownExtensions = new[] {".jpg", ".jpeg", ".tif", ".tiff", ".dng", ".png", ".psd"
                                      ,".psb", ".crw", ".cr2", ".cr3", ".arw", ".sr2", ".srf", ".nef", ".nrw", ".orf", ".raf", ".raw"
                                      ,".rw2", ".srw", ".x3f", ".IIQ"}; // don't change these extensions. Many native implementations rely on external lists of supported files, that are not maintained by core
            // Except compares case-sensitively, so only the exact ".IIQ" entry is dropped from the
            // plugin list.
            KnownExtensionsForPlugins = AllKnownExtensions.Except(new[] {".IIQ"}).ToArray();

        }

        public static IReadOnlyList<string> KnownExtensionsForPlugins { get; }
        public static IReadOnlyList<string> AllKnownExtensions { get; }

    }
}
