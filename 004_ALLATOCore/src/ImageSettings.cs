using System;
using System.Collections.Generic;
using System.Drawing;
using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core
{
    /// <summary>
    /// The settings of an image as its settings file holds them: the settings of each of its
    /// variants, the file name the image was recorded under, its size and which stores (database,
    /// settings file, metadata) still have to be written.
    /// </summary>
    public class ImageSettings
    {
        /// <summary>
        /// The stores an image's changes have not been written to yet.
        /// </summary>
        [Flags]
        public enum DirtyEnum
        {
            None = 0,
            DBDirty = 1,
            SettingsFileDirty = 2,
            MetaDirty = 4,
            AllDataDirty = DBDirty | SettingsFileDirty | MetaDirty,
        }

        public ImageSettings()
            : this(null, null)
        {
        }

        public ImageSettings(IUndoManager argUndoManager)
            : this(argUndoManager, null)
        {
        }

        /// <summary>
        /// Settings undone and redone through argUndoManager, holding argVariants (none when null).
        /// </summary>
        public ImageSettings(IUndoManager argUndoManager, IEnumerable<VariantSettings> argVariants)
        {
            UndoManager = argUndoManager;
            Variants = argVariants == null ? new List<VariantSettings>() : new List<VariantSettings>(argVariants);
        }

        /// <summary>
        /// The loader of an image that has no settings yet: empty settings on the image's undo manager.
        /// </summary>
        public static ImageSettings CreateEmpty(ICoreImage argImage)
        {
            return new ImageSettings(((IUndo)argImage).UndoManager);
        }

        public IUndoManager UndoManager { get; }

        public List<VariantSettings> Variants { get; }

        public DirtyEnum IsDirty { get; set; }

        /// <summary>
        /// The file name the image had when its settings were first written (kept across renames
        /// and copies).
        /// </summary>
        public string SourceFilename { get; set; }

        /// <summary>
        /// The image's size in pixels, kept in the model engine's image values (empty while they hold none).
        /// </summary>
        public Size ImageDimensions
        {
            get => McImage.TryGetImageWidth(out int width) && McImage.TryGetImageHeight(out int height) ? new Size(width, height) : Size.Empty;
            set
            {
                McImage.SetImageWidth(value.Width);
                McImage.SetImageHeight(value.Height);
            }
        }

        public string BitmapHash { get; set; }

        /// <summary>
        /// The pixel size (millimetres) the settings were made with.
        /// </summary>
        public SizeF PixelSize { get; set; }

        /// <summary>
        /// The engine's classification of the image file.
        /// </summary>
        public uint ImageClassification { get; set; }

        /// <summary>
        /// The image-level values of the model engine (values read from the raw file).
        /// </summary>
        public McImage McImage { get; set; } = new McImage();

        public McImage GetMcImageDeepCopy()
        {
            return McImage?.DeepCopy();
        }
    }
}
