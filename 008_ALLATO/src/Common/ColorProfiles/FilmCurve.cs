using System;

namespace ALLATO.Common.ColorProfiles
{
    /// <summary>
    /// A film curve of the colour profile library. Its file is named "ID-Name" like the bundled
    /// input profiles: the camera product it belongs to, then the name shown for it.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("FilmCurve, ProductId={ProductId}, DisplayName={DisplayName}")]
    public class FilmCurve
    {
        public FilmCurve(string argPath)
        {
            Path = argPath;
            InputColorProfile.DisplayNameFromFileName(argPath, out string displayName, out string productId);
            DisplayName = displayName;
            ProductId = productId;
        }

        public string Path { get; }

        public string FileName => System.IO.Path.GetFileName(Path);

        public string DisplayName { get; }

        public string ProductId { get; }
    }
}
