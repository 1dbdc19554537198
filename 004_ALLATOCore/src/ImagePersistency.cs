using System;
using System.IO;
using System.Linq;
using System.Xml;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core
{
    /// <summary>
    /// Reads and writes the settings of images in their XML form, where each value is an element
    /// &lt;E K="key" V="value"/&gt;. This part holds the element writer that the plist sidecars
    /// (<see cref="Serialization.PListSerializable"/>) share.
    /// </summary>
    public static partial class ImagePersistency
    {
        /// <summary>
        /// The loader of images that have no other source of settings: their settings file.
        /// </summary>
        public static readonly ImageSettingsLoaderCallback DefaultImageSettingsLoaderCallback = ReadSettingsFile;

        /// <summary>
        /// The settings in the image's settings file, read by the model engine's persistency; empty
        /// settings when there is no file or it cannot be read.
        /// </summary>
        public static ImageSettings ReadSettingsFile(ICoreImage argImage)
        {
            string path = argImage.SettingsPath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return ImageSettings.CreateEmpty(argImage);
            }

            McSettingsPersistency.ReadFromString(File.ReadAllText(path), path, out McImage mcImage, out McVariantManagedHandle[] variants);
            var settings = new ImageSettings(argImage.UndoManager, (variants ?? Array.Empty<McVariantManagedHandle>()).Select(v => new VariantSettings(new McVariant(v))))
            {
                McImage = mcImage,
                SourceFilename = argImage.FileName,
            };
            return settings;
        }

        /// <summary>
        /// Writes one value as &lt;E K="argKey" V="argValue"/&gt;, the form PListSerializable.ReadXml reads.
        /// </summary>
        public static void WriteElement(string argKey, string argValue, XmlWriter argWriter)
        {
            argWriter.WriteStartElement("E");
            argWriter.WriteAttributeString("K", argKey);
            argWriter.WriteAttributeString("V", argValue);
            argWriter.WriteEndElement();
        }
    }
}
