using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALLATO.Common.ImageCore;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// The colour profiles the program ships and finds: the bundled input profiles (ICC files named
    /// "ID-Name", grouped by the camera product ID), the film curves (named the same way) and the
    /// output profiles, each read from the files in its folders.
    /// </summary>
    public class ColorProfileLibrary : IColorProfileLibrary
    {
        /// <summary>
        /// Profiles in a folder of this name within the library are the cultural heritage ones.
        /// </summary>
        public const string CulturalHeritageFolderName = "CulturalHeritage";

        /// <summary>
        /// The name of the bundled input profile that stands for the profile embedded in the image file.
        /// </summary>
        public const string EmbeddedProfileName = "Embedded";

        private readonly Dictionary<string, ColorProfileProduct> m_products = new Dictionary<string, ColorProfileProduct>(StringComparer.OrdinalIgnoreCase);

        public ColorProfileLibrary(string argInputProfilesFolder, string argFilmCurvesFolder, params string[] argOutputProfileFolders)
        {
            foreach (string path in ProfileFiles(argInputProfilesFolder).Where(InputColorProfile.IsValidPath))
            {
                using (var icc = TryRead(path))
                {
                    if (icc == null)
                    {
                        continue;
                    }
                    InputColorProfile.DisplayNameFromFileName(path, out string displayName, out string productId);
                    string pathInLibrary = path.Substring(argInputProfilesFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    GetOrAddProduct(productId).ColorProfiles.Add(new InputColorProfile(path, displayName, icc.ProfileType, productId, true, IsCulturalHeritageProfile(pathInLibrary)));
                }
            }

            if (Directory.Exists(argFilmCurvesFolder))
            {
                foreach (string path in Directory.EnumerateFiles(argFilmCurvesFolder, "*", SearchOption.AllDirectories).Where(InputColorProfile.IsValidPath))
                {
                    var curve = new FilmCurve(path);
                    GetOrAddProduct(curve.ProductId).FilmCurves.Add(curve);
                }
            }

            foreach (string path in argOutputProfileFolders.SelectMany(ProfileFiles))
            {
                using (var icc = TryRead(path))
                {
                    string name = icc?.Name ?? string.Empty;
                    if (SRGBProfilePath == null && name.StartsWith("sRGB", StringComparison.OrdinalIgnoreCase))
                    {
                        SRGBProfilePath = path;
                    }
                    else if (AdobeRGB1998ProfilePath == null && name.StartsWith("Adobe RGB (1998)", StringComparison.OrdinalIgnoreCase))
                    {
                        AdobeRGB1998ProfilePath = path;
                    }
                }
            }
        }

        /// <summary>
        /// The path of the sRGB output profile, or null when no output folder holds one.
        /// </summary>
        public string SRGBProfilePath { get; }

        /// <summary>
        /// The path of the Adobe RGB (1998) output profile, or null when no output folder holds one.
        /// </summary>
        public string AdobeRGB1998ProfilePath { get; }

        public ColorProfileProduct GetProductFromID(string argProductId)
        {
            m_products.TryGetValue(argProductId ?? string.Empty, out ColorProfileProduct product);
            return product;
        }

        public FilmCurve GetFilmCurve(string argFileName)
        {
            return m_products.Values.SelectMany(p => p.FilmCurves).FirstOrDefault(c => string.Equals(c.FileName, argFileName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the bundled input profile stored under this file name (a path in the library names
        /// the same file), or null.
        /// </summary>
        public InputColorProfile GetBundledInputColorProfile(string argFileName)
        {
            string fileName = Path.GetFileName(argFileName ?? string.Empty);
            return m_products.Values.SelectMany(p => p.ColorProfiles).FirstOrDefault(p => string.Equals(p.FileName, fileName, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsCulturalHeritageProfile(string argFilePathInLibrary)
        {
            string folder = Path.GetDirectoryName(argFilePathInLibrary ?? string.Empty) ?? string.Empty;
            return folder.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Contains(CulturalHeritageFolderName, StringComparer.OrdinalIgnoreCase);
        }

        public static bool IsEmbeddedInputProfile(McICCProfile argProfile)
        {
            if (string.IsNullOrEmpty(argProfile?.FilePathInLibrary))
            {
                return false;
            }
            InputColorProfile.DisplayNameFromFileName(argProfile.FilePathInLibrary, out string displayName, out _);
            return string.Equals(displayName, EmbeddedProfileName, StringComparison.OrdinalIgnoreCase);
        }

        private ColorProfileProduct GetOrAddProduct(string argProductId)
        {
            if (!m_products.TryGetValue(argProductId, out ColorProfileProduct product))
            {
                product = new ColorProfileProduct(argProductId);
                m_products.Add(argProductId, product);
            }
            return product;
        }

        private static IEnumerable<string> ProfileFiles(string argFolder)
        {
            if (!Directory.Exists(argFolder))
            {
                return Enumerable.Empty<string>();
            }
            return Directory.EnumerateFiles(argFolder, "*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".icc", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".icm", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A file that the engine cannot read as a profile is logged and left out of the library.
        /// </summary>
        private static ImageCoreColorProfile TryRead(string argPath)
        {
            try
            {
                return new ImageCoreColorProfile(argPath);
            }
            catch (Exception e)
            {
                Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.ColorProfileTool, "Colour profile {0} left out of the library: {1}", argPath, e.Message);
                return null;
            }
        }
    }
}
