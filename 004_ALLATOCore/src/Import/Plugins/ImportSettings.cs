using System;
using System.Collections.Generic;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Import.Plugins
{
    /// <summary>
    /// Contains the options used by the importer to import pictures from a folder into the catalog.
    /// </summary>
    public sealed class ImportSettings
    {
        /// <summary>
        /// Co-processor that Nikon plugin will use when importing RAW files.
        /// </summary>
        public CoProcessingEngine Engine { get; set; }

        /// <summary>
        /// Set to true to disable the default lens correction from core.
        /// </summary>
        public bool DisableDefaultLensCorrection { get; set; }

        /// <summary>
        /// Allows the import plugin to override the default layers applied to variants during import.
        /// </summary>
        public Action<ICoreVariant /* argVariant */, IPropertySet /* argAdjustments */> VariantDefaultsOverrider { get; set; }

        /// <summary>
        /// Dictionary containing the imported files crop aspect ratios, key being the filename and aspect ratio being stored as float 
        /// </summary>
        public Dictionary<string, float> CropAspectRatios { get; set; } = new Dictionary<string, float>();
    }
}
